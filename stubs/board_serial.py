#!/usr/bin/env python3
"""Stand-in for an NG board on a serial port: not the board's kernel, only the
answers that TrasfRS232's two protocols wait for, done for real.

Usage: board_serial.py COMn SAVEFILE
Makes a pty and links COMn (a path; Mono opens a port name as a path) to it.
Answers NG> to the boot request or a carriage return, DownLoad to dl, one '.'
for each S-record line (S1/S2/S3 data go into a 1 MiB memory, a record outside
it gets 'Invalid download'), NG> after the end record, UFLASH and LOAD. At GO it
saves the data it was given, lowest address to highest, to SAVEFILE.
The boot request gets a start-up banner of 425 bytes before its NG>."""
import os, pty, re, sys, tty

MEMORY = 0x100000
BOOT = b"\x04BOOT\x00"
PROMPT = b"\r\nNG>"
BANNER = b"NG kernel ready\r\n" * 25


def main():
    link, save = sys.argv[1], sys.argv[2]
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    memory, low, high = bytearray(MEMORY), MEMORY, 0
    print("ready", file=sys.stderr, flush=True)
    pending = b""
    while True:
        pending += os.read(master, 4096)
        if BOOT in pending:
            pending = pending.replace(BOOT, b"")
            os.write(master, BANNER + PROMPT)
        *lines, pending = re.split(rb"\r\n|\r|\n", pending)
        for line in lines:
            line = line.decode()
            if line in ("", "UFLASH", "LOAD"):
                os.write(master, PROMPT)
            elif line == "dl":
                os.write(master, b"\r\nDownLoad\r\n")
            elif line == "GO":
                with open(save, "wb") as f:
                    f.write(memory[low:high])
            elif line[:1] == "S" and line[1] in "123":
                count, size = int(line[2:4], 16), int(line[1]) + 1
                address = int(line[4:4 + 2 * size], 16)
                data = bytes.fromhex(line[4 + 2 * size:2 + 2 * count])
                if address + len(data) > MEMORY:
                    os.write(master, b"\r\nInvalid download\r\n")
                    continue
                memory[address:address + len(data)] = data
                low, high = min(low, address), max(high, address + len(data))
                os.write(master, b".")
            elif line[:1] == "S":
                os.write(master, b"." + (PROMPT if line[1] in "789" else b""))


main()
