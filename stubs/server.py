#!/usr/bin/env python3
"""Stand-in for a LoconetOverTcp server, the bridge between TCP clients and a LocoNet interface,
which can't be had here. There is no LocoNet behind it: a SEND that holds a valid LocoNet message
is answered SENT OK and comes back to every client as RECEIVE, like the net's echo; any other SEND
gets SENT ERROR with the reason.

Usage: python3 stubs/server.py [port]   (listens on 127.0.0.1, port 1234 by default; Ctrl+C stops)
"""
import socketserver
import sys
import threading

NAME = "LoconetOverTcp server stand-in 1.0"
clients = set()
lock = threading.Lock()


def check(parameter):
    """The reason why the hex bytes are no valid LocoNet message, or None."""
    try:
        message = bytes(int(token, 16) for token in parameter.split())
    except ValueError:
        return "not hex bytes"
    if not message:
        return "no bytes"
    if not message[0] & 0x80:
        return "opcode without bit 7"
    if any(b & 0x80 for b in message[1:]):
        return "data byte with bit 7"
    kind = (message[0] & 0x60) >> 5
    length = (2, 4, 6)[kind] if kind < 3 else (message[1] if len(message) > 1 else 0)
    if len(message) != length:
        return "length %d, the opcode gives %d" % (len(message), length)
    checksum = 0
    for b in message:
        checksum ^= b
    if checksum != 0xFF:
        return "wrong checksum"
    return None


class Client(socketserver.StreamRequestHandler):
    def write(self, line):
        self.wfile.write((line + "\r\n").encode("ascii"))

    def handle(self):
        with lock:
            clients.add(self)
            self.write("VERSION " + NAME)
        try:
            for raw in self.rfile:
                for line in raw.decode("ascii", "replace").replace("\r", "\n").split("\n"):
                    if line != "SEND" and not line.startswith("SEND "):
                        continue
                    parameter = line[5:]
                    reason = check(parameter)
                    with lock:
                        if reason:
                            self.write("SENT ERROR " + reason)
                            continue
                        self.write("SENT OK")
                        echo = "RECEIVE " + " ".join(parameter.split()).upper()
                        for client in list(clients):
                            try:
                                client.write(echo)
                            except OSError:
                                clients.discard(client)
        finally:
            with lock:
                clients.discard(self)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 1234
    with Server(("127.0.0.1", port), Client) as server:
        print("%s listening on 127.0.0.1:%d" % (NAME, port), flush=True)
        try:
            server.serve_forever()
        except KeyboardInterrupt:
            pass
