#!/usr/bin/env python3
"""Stand-in for the Priority ERP web service that src/API/PriorityAPI.cs calls.

It answers the three procedures, each a form posted to /Priority/<procedure>, in plain text from
its own table of robots, and keeps what they record:
- Check_stolen_robot_flag: the robot's serial number and stolen flag (Y or N), one a line;
  nothing for a robot it does not know.
- Update_priority_mainboard_version: records the robot's mainboard serial number and version.
- Update_priority_parameters, procedure Mainboard_replacement: records the new mainboard and
  answers the robot's software version, or refuses ("Replacement procedure was: Unsuccessful").
Each call is printed on stdout as one line: procedure, fields, "->", answer.
Usage: priority.py <address> <port>; prints "ready" once it listens.
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

# serial number: robot type (family id), stolen flag, software version, mainboard serial, mainboard version
ROBOTS = {
    "RS0001234": [1, "N", 2, "MBRS77001", 2],
    "RS0009876": [1, "N", 2, "MBRS00100", 2],
    "RX0005555": [3, "N", 5, "MBRX00200", 4],
    "RS0006666": [1, "Y", 2, "MBRS00300", 2],
}
REFUSED = "Replacement procedure was: Unsuccessful - "


def check_stolen_robot_flag(serial_number, **_):
    robot = ROBOTS.get(serial_number)
    return "%s\n%s" % (serial_number, robot[1]) if robot else ""


def update_priority_mainboard_version(serial_number, robot_type, mainboard_serial_number, mainboard_version, **_):
    robot = ROBOTS.get(serial_number)
    if robot is None or robot[0] != int(robot_type):
        return "Robot %s of type %s is not in Priority" % (serial_number, robot_type)
    robot[3:5] = [mainboard_serial_number, int(mainboard_version)]
    return "Priority: mainboard %s version %s recorded for %s" % (mainboard_serial_number, mainboard_version, serial_number)


def update_priority_parameters(serial_number, robot_type, mainboard_version, mainboard_serial_number, procedure, **_):
    robot = ROBOTS.get(serial_number)
    if procedure != "Mainboard_replacement":
        return "Unknown procedure " + procedure
    if robot is None:
        return REFUSED + "robot %s is not in Priority" % serial_number
    if robot[0] != int(robot_type):
        return REFUSED + "robot %s is not of type %s" % (serial_number, robot_type)
    if robot[1] == "Y":
        return REFUSED + "robot %s is reported stolen" % serial_number
    robot[3:5] = [mainboard_serial_number, int(mainboard_version)]
    return str(robot[2])


PROCEDURES = {"Check_stolen_robot_flag": check_stolen_robot_flag,
              "Update_priority_mainboard_version": update_priority_mainboard_version,
              "Update_priority_parameters": update_priority_parameters}


class Handler(BaseHTTPRequestHandler):
    # Keeps a connection open for the client's next call, as a web server does; with HTTP/1.0 it
    # closed each one, and a client that sent its next call on it got no answer
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        folder, _, name = self.path.rpartition("/")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        fields = {key: values[0] for key, values in parse_qs(body, keep_blank_values=True).items()}
        try:
            answer = PROCEDURES[name](**fields) if folder == "/Priority" else None
        except (KeyError, TypeError, ValueError):
            answer = None
        print(name, " ".join("%s=%s" % item for item in sorted(fields.items())), "->", repr(answer), flush=True)
        data = (answer or "").encode()
        self.send_response(200 if answer is not None else 400)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *_):
        pass


def main():
    server = ThreadingHTTPServer((sys.argv[1], int(sys.argv[2])), Handler)
    print("ready", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
