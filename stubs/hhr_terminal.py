#!/usr/bin/env python3
"""Stand-in for the HHR mobile terminal, a device: it answers the framed serial protocol of
src/HHRProtocol.cs on a pseudo-terminal, whose name (/dev/pts/N) is the first line it prints.
Its EEPROM is a bytes array, read from --eeprom at start when the file exists (else all 0xFF)
and written back after each erase and each write. Runs until it is stopped."""
import argparse, os, struct, sys, tty

BOF, EOF, ESC = 0xC0, 0xC1, 0x7D
INFO, ACK, UNKNOWN, NACK = 2, 33, 38, 39
MEMORY_SIZE = {5: 262144, 6: 524288}


def frame(msg_type, info=b""):
    body = bytes([0xF8, 0, msg_type, len(info), 0]) + info
    body += bytes([sum(body) & 0xFF])
    out = bytearray([BOF])
    for b in body:
        out += bytes([ESC, b ^ 0x20]) if b in (BOF, EOF, ESC) else bytes([b])
    return bytes(out + bytes([EOF]))


def unstuff(raw):
    out, esc = bytearray(), False
    for b in raw:
        if b == ESC:
            esc = True
        else:
            out.append(b ^ 0x20 if esc else b)
            esc = False
    return bytes(out)


class Terminal:
    def __init__(self, memory_type, eeprom):
        self.memory_type, self.eeprom = memory_type, eeprom
        size = MEMORY_SIZE.get(memory_type, MEMORY_SIZE[5])
        self.memory = bytearray(b"\xff" * size)
        if eeprom and os.path.exists(eeprom):
            data = open(eeprom, "rb").read()[:size]
            self.memory[:len(data)] = data

    def save(self):
        if self.eeprom:
            with open(self.eeprom, "wb") as f:
                f.write(self.memory)

    def answer(self, msg):
        if len(msg) < 6 or sum(msg[:-1]) & 0xFF != msg[-1]:
            return frame(NACK)
        msg_type, info = msg[2], msg[5:-1]
        if msg_type != INFO or not info:
            return frame(UNKNOWN)
        if info[0] == 2:  # request system parameters
            return frame(INFO, bytes([3] + [0] * 9 + [self.memory_type]))
        if info[0] == 9:  # set time
            return frame(ACK)
        if info[0] == 10:  # delete extern EEPROM
            self.memory[:] = b"\xff" * len(self.memory)
            self.save()
            return frame(ACK)
        if info[0] == 15:  # send data
            address = struct.unpack("<I", info[2:6])[0]
            self.memory[address:address + len(info) - 6] = info[6:]
            self.save()
            return frame(ACK)
        if info[0] == 16:  # request data
            address, count = struct.unpack("<I", info[2:6])[0], info[6]
            return frame(INFO, bytes([15, info[1]]) + info[2:6] + self.memory[address:address + count])
        return frame(UNKNOWN)


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument("--type", type=int, default=5, help="memory type it reports (5 or 6)")
    parser.add_argument("--eeprom", help="file that holds its memory")
    args = parser.parse_args()
    terminal = Terminal(args.type, args.eeprom)
    master, slave = os.openpty()
    tty.setraw(slave)
    print(os.ttyname(slave), flush=True)
    raw = None
    while True:
        for b in os.read(master, 4096):
            if b == BOF:
                raw = bytearray()
            elif b == EOF and raw is not None:
                os.write(master, terminal.answer(unstuff(raw)))
                raw = None
            elif raw is not None:
                raw.append(b)


if __name__ == "__main__":
    try:
        main()
    except KeyboardInterrupt:
        sys.exit(0)
