#!/usr/bin/env python3
"""Stand-in for one robotic mower (family RS, RC, RX or RK) on a serial line.

It speaks the packets of src/RobotAPI.cs: 170, length, 30, message id, two packet ids, payload,
checksum (the sum of every byte before it, mod 256); values travel most significant byte first.
It answers from its own state: its family and versions, EEPROM values, defaults and strings that
writes change (lawn options and operation logs among the values), telemetry, analog readings that
its motors change, robot messages, built-in tests, its ROM's CRC; anything else it acknowledges
with the packet ids it got. While its debug bitmap (EEPROM value 0) is set it sends debug strings
(packet type 9) and debug data rows (type 10) every 50 ms: bit 0 "1 1 left right mow sequence", bit 1
"2 2 battery_voltage charging_current sequence" (short values; the Debug Parameters rows that
describe them name these prefixes).
It prints each request it takes, "<message name> <payload in hex>", on its standard output.

The line: stubs/robot/run.sh keeps a socat pty linked as /dev/<port> relayed to the unix socket
/tmp/standin-<port>.sock; this program connects there, so it can stop and start while the port
stays. It prints "ready" once connected.

A sync byte (0x7F) alone on the line starts the robot's bootloader (the STM32 USART bootloader,
ST AN3155: erase, write memory, go); go writes the flash it got to the image file and the robot
answers again.
Usage: robot.py RS|RC|RX|RK [port, default: the first of $STANDIN_PORTS] [option...]
Options:
  --image=FILE                  where go writes the flash
and a robot on a bad line, or with something to say:
  --messages=USER,FAILURE,STOP  the robot's user message, system failure and stop reason ids
  --short=N                     its bulk EEPROM answers carry at most N values
  --lose=NAME                   it misses every other request of message NAME, the first included
  --wrong-ids=NAME              its answers to NAME carry other packet ids
  --bad-checksum=NAME           its answers to NAME carry a wrong checksum
"""
import os
import socket
import sys
import threading
import time

# The message ids of the robot classes' ApiMessageId, from 1
NAMES = """A2d Telemetry Bit Acknowledge Dummy Eeprom_param_get Eeprom_param_set Factory_default
Eeprom_string_get Menu_place_set Fake_button_press Eeprom_param_get_default Final_test_enable Reset
Robot_configuration Sleep Charge_prepare Charge_exit Mow_motor Drive_navigation Automatic_operation
Miscellaneous eeprom_string_set drive_motor eeprom_params_get remote_control user_message
special_information external_data eeprom_default_params_get eeprom_params_set eeprom_params_get_1
robot_operation_information_get rom_memory_test""".split()
ID = {name: number + 1 for number, name in enumerate(NAMES)}
EMPTY = 0xFFFFFFFF
NOT_SET_DAY = 0xFFFF00FF  # departure time not set, no mowing time, no zone

# family id, software configuration, software release id, mainboard version, model id (RX only)
FAMILIES = {"RS": (1, 3, 301, 2, None), "RC": (2, 1, 412, 3, None), "RX": (3, 2, 520, 4, 2), "RK": (4, 1, 105, 1, None)}

# EEPROM after the common values, as the family classes' EepromParameterId go on (RK has none):
# lawn options (RS, RC: program bits, two inactive times "from << 16 | to" in minutes, inactive
# days, program zones, zone area indexes four bits a zone; RX: program bits, one value a day from
# Sunday "departure << 16 | mowing time in 10 minutes << 8 | zone"), then ten operation stop
# events "reason << 24 | zone << 16 | operation minutes" and ten battery run times in minutes.
LOG_VALUES = [2 << 24 | 0 << 16 | 95, 4 << 24 | 1 << 16 | 140, 5 << 24 | 0 << 16 | 30] + [EMPTY] * 7 + [62, 58, 61, 55] + [EMPTY] * 6
LAWN = {"RS": ([0, EMPTY, EMPTY, 0, 1, 0], [5, 1320 << 16 | 360, 720 << 16 | 780, 0b1000001, 0b11, 0x13]),
        "RX": ([0] + [NOT_SET_DAY] * 7, [1, NOT_SET_DAY, 540 << 16 | 12 << 8 | 0, NOT_SET_DAY, NOT_SET_DAY, 630 << 16 | 9 << 8 | 1, NOT_SET_DAY, NOT_SET_DAY])}
LAWN["RC"] = LAWN["RS"]
# The Miscellaneous type that asks for the id of the last EEPROM parameter (the classes' MiscellaneousType)
EEPROM_PARAM_ID_NUMBER = 1


class Device:
    """What serve asks of what is on the line: take answers a request, send writes to the line."""
    line = None

    def take(self, request):
        return self.answer(request[3], request[4], request[5], list(request[6:-1]))

    def send(self, data):
        self.line.sendall(data)


class Robot(Device):
    def __init__(self, family, options):
        self.name = family
        self.family, self.configuration, self.release, self.mainboard, model = FAMILIES[family]
        # What a factory default keeps: the software version and model id
        self.kept = [1, 8] if model is not None else [1]
        # EEPROM: debug bitmap, software version, GSM, language, units, mowing height, rain sensor, anti-theft[, model]
        self.defaults = [0, self.release, 0, 0, 0, 40, 1, 0] + ([model] if model is not None else [])
        self.values = [0, self.release, 1, 2, 1, 55, 1, 1] + ([model] if model is not None else [])
        if family in LAWN:
            self.defaults += LAWN[family][0] + [EMPTY] * 20
            self.values += LAWN[family][1] + LOG_VALUES
        self.strings = [family + "0001234", "MB" + family + "77001", family + " stand-in", family + "-BT-1234"]
        # battery state, battery voltage, charging current, robot state, wire signal, software test id
        self.telemetry = [2, 25600, 0, 1, 87, 7]
        # user message id, system failure, stop reason (0: none)
        self.messages = [int(value) for value in options.get("--messages", "0,0,0").split(",")]
        # The software in its ROM, and the motors: drive pwm left and right, mow pwm and when it stops
        self.rom = ("%s software %d " % (family, self.release)).encode() * 64
        self.drive, self.mow, self.mow_until = [0, 0], 0, 0
        self.date = None
        self.asleep_until = 0
        self.options = options
        self.missed = {}
        self.line = None
        self.sending = threading.Lock()

    def analog(self):
        """battery voltage, charger voltage, left and right drive and mow motor currents"""
        mow = self.mow * 2 if time.time() < self.mow_until else 0
        return [2560, 0, self.drive[0] * 3, self.drive[1] * 3, mow]

    def answer(self, message_id, id1, id2, payload):
        name = NAMES[message_id - 1] if 0 < message_id <= len(NAMES) else None
        word = lambda at: (payload[at] << 8) | payload[at + 1]
        if name == "Bit":
            return self.bit(message_id, id1, id2, payload)
        if name == "Robot_configuration":
            return packet(message_id, self.family, self.configuration, short(self.release) + [self.mainboard])
        if name in ("Eeprom_param_get", "Eeprom_param_get_default"):
            table = self.values if name == "Eeprom_param_get" else self.defaults
            parameter = word(0)
            return packet(message_id, id1, id2, long(table[parameter] if parameter < len(table) else EMPTY))
        if name in ("eeprom_params_get", "eeprom_default_params_get"):
            table = self.values if name == "eeprom_params_get" else self.defaults
            first, last = word(0), min(word(2), len(table) - 1)
            last = min(last, first + int(self.options.get("--short", 255)) - 1)
            return packet(message_id, id1, id2, sum((long(value) for value in table[first:last + 1]), []))
        if name == "Eeprom_param_set" and word(0) < len(self.values):
            self.values[word(0)] = int.from_bytes(bytes(payload[3:7]), "big")
        if name == "Eeprom_string_get":
            string = self.strings[word(0)] if word(0) < len(self.strings) else ""
            return packet(message_id, id1, id2, list(string.encode("ascii")))
        if name == "eeprom_string_set" and word(0) < len(self.strings):
            self.strings[word(0)] = bytes(payload[4:4 + payload[3]]).decode("ascii")
        if name == "Telemetry":
            return packet(message_id, id1, id2, sum((long(value) for value in self.telemetry), []))
        if name == "A2d":
            analog = self.analog()
            return packet(message_id, id1, id2, [len(analog)] + sum((short(value) for value in analog), []))
        if name == "user_message":
            # bitmap (bit 0 user message, 1 system failure, 2 stop reason), then the three ids
            user, failure, stop = self.messages
            body = [int(user > 0) | int(failure > 0) << 1 | int(stop > 0) << 2] + short(user) + short(stop) + short(failure)
            return packet(message_id, body[0], body[1], body[2:])
        return self.command(name, message_id, id1, id2, payload)

    def command(self, name, message_id, id1, id2, payload):
        """The commands that change or report the robot's state; acknowledged unless they report."""
        word = lambda at: (payload[at] << 8) | payload[at + 1]
        if name == "Miscellaneous" and word(0) == EEPROM_PARAM_ID_NUMBER:
            return packet(message_id, id1, id2, short(word(0)) + long(len(self.values) - 1))
        if name == "Miscellaneous":
            bluetooth_rename(self, word(0))
        if name == "rom_memory_test":
            return packet(message_id, id1, id2, short(crc16(self.rom)))
        if name == "Factory_default":
            self.values = [self.values[index] if index in self.kept else default for index, default in enumerate(self.defaults)]
        if name == "Reset":
            # It restarts: motors stop, and it hears nothing for a moment
            self.drive, self.mow, self.asleep_until = [0, 0], 0, time.time() + 0.3
        if name == "drive_motor":
            self.drive = [payload[2], payload[3]]
        if name == "Mow_motor":
            self.mow, self.mow_until = payload[2] + payload[3], time.time() + word(0)
        if name == "external_data":
            self.date = payload[2:]
        return packet(ID["Acknowledge"], id1, id2, [])

    def take(self, request):
        """Answers one request, on a line as bad as the options say."""
        name = NAMES[request[3] - 1] if 0 < request[3] <= len(NAMES) else str(request[3])
        print(name, bytes(request[6:-1]).hex(), flush=True)
        if time.time() < self.asleep_until:
            return None
        if self.options.get("--lose") == name:
            self.missed[name] = not self.missed.get(name, False)
            if self.missed[name]:
                return None
        reply = self.answer(request[3], request[4], request[5], list(request[6:-1]))
        if self.options.get("--wrong-ids") == name:
            reply = reply[:4] + bytes([reply[4] ^ 0x55, reply[5]]) + reply[6:-1]
            reply += bytes([sum(reply) % 256])
        if self.options.get("--bad-checksum") == name:
            reply = reply[:-1] + bytes([(reply[-1] + 1) % 256])
        return reply

    def send(self, data):
        with self.sending:
            self.line.sendall(data)

    def debug(self):
        """Sends the debug rows its bitmap asks for while the line is up."""
        sequence = 0
        while True:
            time.sleep(0.05)
            bitmap = self.values[0]
            if bitmap == 0 or bitmap == EMPTY:
                continue
            sequence = (sequence + 1) % 32768
            rows = []
            if bitmap & 1:
                rows.append([1, 1] + self.analog()[2:] + [sequence])
            if bitmap & 2:
                rows.append([2, 2, self.telemetry[1], self.telemetry[2], sequence])
            text = list(("%s state %d sequence %d\n" % (self.name, self.telemetry[3], sequence)).encode("ascii"))
            try:
                self.send(debug_packet(9, text))
                for row in rows:
                    self.send(debug_packet(10, [1] + sum((short(value) for value in row), [])))
            except OSError:
                return

    def bit(self, message_id, id1, id2, payload):
        """A built-in test (RobotFamilyAPI.Robot_start_bit): the test, its kind, then inputs (index and
        4-byte value) that change its limits. It checks readings against their limits (200 unless
        changed): error bit n is reading n over its limit; the readings are its outputs. The motor
        tests run the motors: 120, 118 and 300 mA more than they draw. It acknowledges, then
        answers; the wire sensors' test listens to the wire for 2 s first."""
        test = payload[0]
        motors = [current + load for current, load in zip(self.analog()[2:5], [120, 118, 300])]
        readings = {0: motors, 1: motors[0:2], 2: motors[2:3], 3: self.telemetry[4:5]}.get(test, [])
        limits = [200] * len(readings)
        for at in range(2, len(payload) - 4, 5):
            if payload[at] < len(limits):
                limits[payload[at]] = int.from_bytes(bytes(payload[at + 1:at + 5]), "big")
        errors = sum(1 << n for n, (reading, limit) in enumerate(zip(readings, limits)) if reading > limit)
        result = packet(message_id, id1, id2, [test] + long(errors) + long(0) + [0] + sum((long(value) for value in readings), []))
        if test == 3:
            later = threading.Timer(2, self.send, [result])
            later.daemon = True
            later.start()
            result = b""
        return packet(ID["Acknowledge"], id1, id2, []) + result


# Miscellaneous types (the robot classes' MiscellaneousType) that rename the Bluetooth module, and
# the string each takes the name from: the mainboard serial number, the Bluetooth device name
BLUETOOTH_NAMES = {2: 1, 3: 3}


def bluetooth_rename(robot, miscellaneous_type):
    """The Bluetooth module takes the name from the robot's strings and restarts; once up (0.3 s)
    it reports its link with its name on the Bluetooth channel (packets of type 32) every 0.2 s
    for 2 s, until a new rename restarts it."""
    if miscellaneous_type not in BLUETOOTH_NAMES:
        return
    robot.bluetooth_name = robot.strings[BLUETOOTH_NAMES[miscellaneous_type]]
    robot.bluetooth_restarts = restart = getattr(robot, "bluetooth_restarts", 0) + 1

    def report():
        time.sleep(0.3)
        for _ in range(10):
            if robot.bluetooth_restarts != restart:
                return
            data = [170, 4 + len(robot.bluetooth_name), 32] + list(robot.bluetooth_name.encode("ascii"))
            robot.send(bytes(data + [sum(data) % 256]))
            time.sleep(0.2)
    threading.Thread(target=report, daemon=True).start()


def short(value):
    return [(value >> 8) & 0xFF, value & 0xFF]


def long(value):
    return [(value >> shift) & 0xFF for shift in (24, 16, 8, 0)]


def packet(message_id, id1, id2, payload):
    data = [170, 7 + len(payload), 30, message_id, id1, id2] + payload
    return bytes(data + [sum(data) % 256])


def debug_packet(packet_type, payload):
    data = [170, 4 + len(payload), packet_type] + payload
    return bytes(data + [sum(data) % 256])


def crc16(data):
    """CRC-16/CCITT-FALSE"""
    crc = 0xFFFF
    for byte in data:
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) & 0xFFFF if crc & 0x8000 else (crc << 1) & 0xFFFF
    return crc


def serve(robot, line):
    """Reads packets from the line and answers each one whose checksum fits."""
    robot.line = line
    buffer = b""
    while True:
        data = line.recv(4096)
        if not data:
            return
        if data == bytes([SYNC]):  # a programmer's sync byte alone: the bootloader takes the line
            buffer, data = b"", bootloader(line)
        buffer += data
        while True:
            start = buffer.find(170)
            buffer = buffer[start:] if start >= 0 else b""
            if len(buffer) < 3 or (buffer[1] >= 7 and buffer[2] == 30 and len(buffer) < buffer[1]):
                break
            received = buffer[:buffer[1]]
            if len(received) < 7 or received[2] != 30 or sum(received[:-1]) % 256 != received[-1]:
                buffer = buffer[1:]  # no packet starts here
                continue
            buffer = buffer[len(received):]
            try:
                reply = robot.take(received)
                if reply:
                    robot.send(reply)
            except (IndexError, UnicodeDecodeError):
                pass  # a request too short for its message: no answer


# ---- The robot's bootloader (firmware burning) ----

SYNC, ACK, NACK = 0x7F, 0x79, 0x1F
ERASE, WRITE_MEMORY, GO = 0x43, 0x31, 0x21
FLASH = 0x08000000
image_file = None  # --image=FILE: where go writes the flash


def xor(data):
    result = 0
    for byte in data:
        result ^= byte
    return result


def bootloader(line):
    """Answers a programmer (ST AN3155: each command byte with its complement, then its arguments
    with an XOR checksum, each step answered ACK or NACK) until go; returns what came after it."""
    pending = b""
    flash = bytearray()

    def read(count):
        nonlocal pending
        while len(pending) < count:
            data = line.recv(4096)
            if not data:
                sys.exit()
            pending += data
        taken, pending = pending[:count], pending[count:]
        return taken

    def answer(ok):
        line.sendall(bytes([ACK if ok else NACK]))
        return ok

    answer(True)
    while True:
        command, complement = read(2)
        if not answer(command ^ complement == 0xFF and command in (ERASE, WRITE_MEMORY, GO)):
            continue
        if command == ERASE:  # only the global erase: 0xFF 0x00
            count = read(1)[0]
            rest = read(1 if count == 0xFF else count + 2)
            if answer(count == 0xFF and rest == b"\0"):
                flash = bytearray()
            continue
        address = read(5)
        offset = int.from_bytes(address[:4], "big") - FLASH
        if xor(address) != 0 or offset < 0:
            answer(False)
        elif command == GO:  # the robot's program starts
            if image_file:
                with open(image_file, "wb") as image:
                    image.write(flash)
            answer(True)
            return pending
        elif answer(True):  # write memory: the byte count - 1, the bytes, checksum
            count = read(1)
            data = read(count[0] + 2)
            if answer(xor(count + data) == 0):
                flash.extend(b"\xff" * (offset + count[0] + 1 - len(flash)))
                flash[offset:offset + count[0] + 1] = data[:-1]


def connect(port):
    """The stand-in's end of the port's line (stubs/robot/run.sh relays it); prints "ready"."""
    line = socket.socket(socket.AF_UNIX)
    for _ in range(100):
        try:
            line.connect("/tmp/standin-%s.sock" % os.path.basename(port))
            break
        except OSError:
            time.sleep(0.05)
    else:
        sys.exit("no line at /tmp/standin-%s.sock: start it through stubs/robot/run.sh" % port)
    print("ready", flush=True)
    return line


def main():
    global image_file
    options = dict(argument.split("=", 1) for argument in sys.argv[1:] if argument.startswith("--"))
    arguments = [argument for argument in sys.argv[1:] if not argument.startswith("--")]
    image_file = options.get("--image")
    family = arguments[0] if arguments else "RS"
    port = arguments[1] if len(arguments) > 1 else os.environ.get("STANDIN_PORTS", "ttyUSB9").split()[0]
    robot = Robot(family, options)
    line = connect(port)
    robot.line = line
    threading.Thread(target=robot.debug, daemon=True).start()
    serve(robot, line)


if __name__ == "__main__":
    main()
