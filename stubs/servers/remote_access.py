#!/usr/bin/env python3
"""Stand-in for the remote-access server that HttpClientDevice (src/HttpClientDevice.cs) talks to:
a plain relay that keeps a session per robot serial and station and passes packets between the
program and the robot at the station. A station's robot is on a serial line: the relay opens the
station's port as the station's PC would, so a robot stand-in (stubs/robot/robot.py) on that port
answers (run it through stubs/robot/run.sh, which makes the ports and the server name).

HTTP under /remote_access/sessions:
  POST                {robot_serial_number, station_name, session_id, new_session} -> {session_id}:
                      the session of that robot and station, the given one kept unless new_session
                      (404: the station is not connected)
  POST   /<id>/packets  bytes for the robot (404: no such session)
  GET    /<id>/packets  what the robot sent since the last GET, while the session last wrote
  DELETE /<id>          ends the session
Usage: remote_access.py <server name> <port> <station>=<serial port> [...]; prints "ready".
"""
import itertools
import json
import os
import select
import socket
import sys
import threading
import time
import tty
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PATH = "/remote_access/sessions"
lock = threading.Lock()
stations = {}  # name -> Station
sessions = {}  # id -> Session
session_ids = itertools.count(1)


class Session:
    def __init__(self, number, robot_serial, station):
        self.id, self.robot_serial, self.station = number, robot_serial, station
        self.inbox = bytearray()


class Station:
    """The station's serial line; what the robot sends goes to the session that wrote last."""

    def __init__(self, port):
        self.port, self.line, self.session = port, None, None

    def write(self, session, data):
        if self.line is None:
            self.line = os.open(self.port, os.O_RDWR | os.O_NOCTTY)
            tty.setraw(self.line)
            threading.Thread(target=self.read, daemon=True).start()
        self.session = session
        os.write(self.line, data)

    def read(self):
        while True:
            if not select.select([self.line], [], [], 0.5)[0]:
                continue
            try:
                data = os.read(self.line, 4096)
            except OSError:
                time.sleep(0.1)  # no robot on the line just now
                continue
            with lock:
                if self.session is not None and self.session.id in sessions:
                    self.session.inbox += data


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status, body=b"", content_type="application/octet-stream"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def session(self):
        """The session the path names, or None (answered 404)."""
        parts = self.path[len(PATH):].strip("/").split("/")
        session = sessions.get(int(parts[0])) if self.path.startswith(PATH + "/") and parts[0].isdigit() else None
        if session is None:
            self.answer(404, b"No such session", "text/plain")
        return session

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def do_POST(self):
        if self.path.rstrip("/") == PATH:
            request = json.loads(self.body())
            station = request["station_name"]
            if station not in stations:
                return self.answer(404, ("Station %s is not connected" % station).encode(), "text/plain")
            with lock:
                key = (request["robot_serial_number"], station)
                session = next((s for s in sessions.values() if (s.robot_serial, s.station) == key), None)
                if session is not None and (request["new_session"] or session.id != request["session_id"]):
                    del sessions[session.id]
                    session = None
                if session is None:
                    session = Session(next(session_ids), *key)
                    sessions[session.id] = session
            return self.answer(200, json.dumps({"session_id": session.id}).encode(), "application/json")
        data = self.body()
        session = self.session()
        if session is not None:
            stations[session.station].write(session, data)
            self.answer(200)

    def do_GET(self):
        with lock:
            session = self.session()
            if session is not None:
                data, session.inbox = bytes(session.inbox), bytearray()
        if session is not None:
            self.answer(200, data)

    def do_DELETE(self):
        with lock:
            session = self.session()
            if session is not None:
                del sessions[session.id]
        if session is not None:
            self.answer(200)

    def log_message(self, *args):
        pass


def main():
    name, port = sys.argv[1], int(sys.argv[2])
    for argument in sys.argv[3:]:
        station, serial_port = argument.split("=", 1)
        stations[station] = Station(serial_port)
    server = ThreadingHTTPServer((socket.gethostbyname(name), port), Handler)
    print("ready", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
