#!/usr/bin/env python3
"""Stand-in for the test devices on their serial lines: the ATE (automatic test equipment), the
docking station and the multimeter of src/AteAPI.cs, DockingStationAPI.cs and MultimeterAPI.cs.

Each speaks the robot's packets (see stubs/robot/robot.py, whose packet and line code it uses) and
answers from its own state; values travel as 4 bytes, most significant first. Messages they share
with the robot keep its ids. Like the robot, a device connects to /tmp/standin-<port>.sock, which
stubs/robot/run.sh relays to the pty /dev/<port>, and prints "ready" once connected.
Usage: devices.py ATE|DS|MM port
"""
import os
import sys

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "robot"))
from robot import EMPTY, ID, Device, connect, long, packet, serve  # noqa: E402

TELEMETRY, ACKNOWLEDGE, EEPROM_PARAM_GET, EEPROM_PARAM_SET, MISCELLANEOUS = (
    ID["Telemetry"], ID["Acknowledge"], ID["Eeprom_param_get"], ID["Eeprom_param_set"], ID["Miscellaneous"])
OWN = 40


def values(numbers):
    return sum((long(number) for number in numbers), [])


class Ate(Device):
    """A bench supply for the robot's board behind relays (robot power, charger, load). Miscellaneous
    sets one relay and answers with all of them; the supply's voltage (mV) is set by its own message;
    Telemetry: the voltage at the robot and the current the load draws."""

    def __init__(self):
        self.millivolts, self.relays = 0, [0, 0, 0]

    def answer(self, message_id, id1, id2, payload):
        if message_id == TELEMETRY:
            volts = self.millivolts if self.relays[0] else 0
            return packet(message_id, id1, id2, values([volts, volts // 20 if self.relays[2] else 0]))
        if message_id == MISCELLANEOUS:
            self.relays[(payload[0] << 8) | payload[1]] = payload[2]
            # A command it takes is acknowledged first, as the robot does
            return packet(ACKNOWLEDGE, id1, id2, []) + packet(message_id, id1, id2, values(self.relays))
        if message_id == OWN:
            self.millivolts = (payload[0] << 8) | payload[1]
        return packet(ACKNOWLEDGE, id1, id2, [])


class DockingStation(Device):
    """A charging dock that drives the perimeter wire. Its EEPROM holds the charging current limit
    (mA) and the wire signal level (%); its own message turns charging on or off. Telemetry: the
    charging voltage (mV) and current (mA), and the wire signal."""

    def __init__(self):
        self.eeprom, self.charging = [1200, 60], 0

    def answer(self, message_id, id1, id2, payload):
        parameter = (payload[0] << 8) | payload[1] if len(payload) > 1 else 0
        if message_id == TELEMETRY:
            return packet(message_id, id1, id2, values([28000 * self.charging, min(self.eeprom[0], 1500) * self.charging, self.eeprom[1]]))
        if message_id == EEPROM_PARAM_GET:
            return packet(message_id, id1, id2, long(self.eeprom[parameter] if parameter < len(self.eeprom) else EMPTY))
        if message_id == EEPROM_PARAM_SET and parameter < len(self.eeprom):
            self.eeprom[parameter] = int.from_bytes(bytes(payload[3:7]), "big")
        if message_id == OWN:
            self.charging = 1 if payload[0] else 0
        return packet(ACKNOWLEDGE, id1, id2, [])


class Multimeter(Device):
    """A multimeter on a robot battery that charges: each reading is 10 above the one before, from a
    start that depends on the mode its own message sets (DC mV, DC mA, ohm). Telemetry: the reading
    and the mode."""

    STARTS = [12000, 1500, 470]

    def __init__(self):
        self.mode, self.readings = 0, 0

    def answer(self, message_id, id1, id2, payload):
        if message_id == TELEMETRY:
            self.readings += 1
            return packet(message_id, id1, id2, values([self.STARTS[self.mode] + 10 * (self.readings - 1), self.mode]))
        if message_id == OWN:
            self.mode, self.readings = payload[0], 0
        return packet(ACKNOWLEDGE, id1, id2, [])


def main():
    device = {"ATE": Ate, "DS": DockingStation, "MM": Multimeter}[sys.argv[1]]()
    port = os.path.basename(sys.argv[2])
    serve(device, connect(port))


if __name__ == "__main__":
    main()
