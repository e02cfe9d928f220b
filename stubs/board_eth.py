#!/usr/bin/env python3
"""Stand-in for an NG board on Ethernet: not the board's firmware, only the
flash frames that FrameWcs sends, done for real on a flash held in a file.
A read is answered in two TCP segments, as a board with a small send buffer does.

Usage: board_eth.py HOST FLASHFILE [SIZE]
Listens on HOST port 6000. FLASHFILE is loaded at start (made of SIZE zero
bytes, default 0x20000, when missing) and saved after each change."""
import os, socket, sys, time

# autostart (100) needs nothing and gets no answer
OPEN, WRITE, CLOSE, READ = 6, 5, 7, 8
OVERFLOW = 3


def recv(conn, n):
    data = b""
    while len(data) < n:
        part = conn.recv(n - len(data))
        if not part:
            raise EOFError
        data += part
    return data


def serve(conn, path, flash):
    addr = 0
    while True:
        head = recv(conn, 8)
        length = head[2] | head[3] << 8
        where = int.from_bytes(head[4:8], "little")
        if head[0] == OPEN:
            addr = where
        elif head[0] == WRITE:
            data = recv(conn, length)
            if addr + length > len(flash):
                conn.sendall(bytes([OVERFLOW]))
                continue
            flash[addr:addr + length] = data
            addr += length
            with open(path, "wb") as f:
                f.write(flash)
            conn.sendall(b"\0")
        elif head[0] == CLOSE:
            conn.sendall(b"\0")
        elif head[0] == READ:
            half = where + length // 2
            conn.sendall(flash[where:half])
            time.sleep(0.05)
            conn.sendall(flash[half:where + length])


def main():
    host, path = sys.argv[1], sys.argv[2]
    size = int(sys.argv[3], 0) if len(sys.argv) > 3 else 0x20000
    if not os.path.exists(path):
        with open(path, "wb") as f:
            f.write(bytes(size))
    with open(path, "rb") as f:
        flash = bytearray(f.read())
    server = socket.create_server((host, 6000))
    print("listening", file=sys.stderr, flush=True)
    while True:
        conn, _ = server.accept()
        with conn:
            try:
                serve(conn, path, flash)
            except (EOFError, ConnectionError):
                pass


main()
