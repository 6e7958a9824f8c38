#!/usr/bin/env python3
"""Stand-in for the M12/FB32 controller (the device) that the Configurator (001) and the driver (003) talk to over a
COM port; for the tests, it sits on one end of a socat pty pair (tests/Device.cs). It answers both wire protocols
(JOBS.md "Wire protocols") from its own state:
- 0x7E register protocol (001 HardWorks/MIVOTOR.cs): configuration memory written through reg 888 windows, its length
  and data read back through 892, CRC on 56 <- 0x1644 read from 58, 50 <- 0x1518 applies (error flags in 300), debug
  commands on 54, state on 254, RAM byte x at 1024 + x; Modbus-style 0xFFFF errors.
- 0xFA net-var protocol (003 MivotorMwProtoPackerBase.cs, MivotorMwDPacker.cs): ReadNvValues, ReadNvInfo
  (NetworkVariableVer0 descriptors), WriteNvValues with the NVCRC and read-only guards, broadcast time sync, and with
  --unregistered the registration requests in second 59 until a RegisterResponse gives it an address.
Usage: controller.py --port PATH [--table FILE] [--address N] [--unregistered --mac1 HEX12 --mac2 HEX12]
Prints "ready" once the port is open, then runs until killed."""
import argparse
import datetime
import os
import select
import struct
import sys
import time
import tty

NVCRC, YEAR, MONTH, DAY, HOUR, MINUTE, SECOND, MAC1, MAC2, ADDRESS, COUNT = 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 73
CLOCK = (YEAR, MONTH, DAY, HOUR, MINUTE, SECOND)
READ_ONLY = (NVCRC, MAC1, MAC2, COUNT)
# type name -> (struct code, EDataType of the descriptor; the 3-bit code has no signed kinds: Int32 is a DWord)
TYPES = {'Boolean': ('?', 0), 'Byte': ('B', 1), 'UInt16': ('H', 2), 'UInt32': ('I', 3), 'Int32': ('i', 3),
         'Single': ('f', 4), 'DateTime': ('I', 5)}
REG_CONFIG, REG_WINDOW, REG_CALC_CRC, REG_CRC, REG_APPLY, REG_FLAGS, REG_DEBUG, REG_STATE, REG_RAM = \
    888, 892, 56, 58, 50, 300, 54, 254, 1024
ILLEGAL_FUNCTION, ILLEGAL_DATA_ADDRESS, ILLEGAL_DATA_VALUE = 1, 2, 3
# reg 54 command -> reg 254 state (0 all off, 1 intermodule stopped and logic running, 3 all on)
DEBUG_STATES = {5600: 0, 5601: 1, 5603: 0, 5604: 0, 5605: 3}  # stop, play, pause, one run (then paused), include all
CONFIG_SIZE, RAM_SIZE = 0x40000, 0x10000 - REG_RAM


def crc16(data):
    """CRC-16/XMODEM (poly 0x1021, init 0), as MIVOTOR.GetCRC and ArrayTools.CalcCRC16."""
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1) & 0xFFFF
    return crc


class Var:
    def __init__(self, line):
        index, self.type, self.int_name, self.full_name, size, value, flags = [c.strip() for c in line.split('|')]
        self.index, self.size, self.flags = int(index), int(size), int(flags)
        code = TYPES[self.type][0]
        items = [float(v) if code == 'f' else int(v, 0) for v in value.split(',')]
        self.default = struct.pack('<%d%s' % (self.size, code), *items)
        self.value = self.default

    def descriptor(self):
        """NetworkVariableVer0 record: index, type<<5, value type, full name, internal name, array size, default,
        state flags."""
        full, short = self.full_name.encode('utf-8'), self.int_name.encode('utf-8')
        assert len(full) <= 30 and len(short) <= 5, 'name too long: %d' % self.index
        return (struct.pack('<HBH', self.index, TYPES[self.type][1] << 5, 0) + bytes([len(full)]) + full +
                bytes([len(short)]) + short + struct.pack('<H', self.size) + self.default + bytes([self.flags]))


class Controller:
    def __init__(self, args):
        with open(args.table, encoding='utf-8') as f:
            lines = [l for l in f if l.strip() and not l.lstrip().startswith('#')]
        self.vars = {v.index: v for v in map(Var, lines)}
        if args.mac1:
            self.vars[MAC1].value = bytes.fromhex(args.mac1)
        if args.mac2:
            self.vars[MAC2].value = bytes.fromhex(args.mac2)
        self.vars[COUNT].value = struct.pack('<H', max(self.vars) + 1)
        self.vars[NVCRC].value = struct.pack('<H', crc16(b''.join(self.vars[i].descriptor() for i in sorted(self.vars))))
        self.address = args.address if args.address is not None else struct.unpack('<H', self.vars[ADDRESS].value)[0]
        self.clock = (self.clock_fields_time({i: self.vars[i].value[0] for i in CLOCK}), time.monotonic())
        self.unregistered = args.unregistered
        self.requested_minute = None
        self.transaction = 0
        self.config = bytearray()   # configuration memory (reg 888 / 892)
        self.window = 0             # read position of reg 892
        self.config_crc = 0         # reg 58
        self.error_flags = 0        # reg 300
        self.state = 3              # reg 254
        self.ram = bytearray(RAM_SIZE)

    # ---- clock (variables 7..12) ----
    @staticmethod
    def clock_fields_time(f):
        return datetime.datetime(f[YEAR] + 1970, f[MONTH], f[DAY], f[HOUR], f[MINUTE], f[SECOND])

    def now(self):
        return self.clock[0] + datetime.timedelta(seconds=time.monotonic() - self.clock[1])

    def value(self, index):
        if index in CLOCK:
            t = self.now()
            return bytes([(t.year - 1970, t.month, t.day, t.hour, t.minute, t.second)[CLOCK.index(index)]])
        if index == ADDRESS:
            return struct.pack('<H', self.address)
        return self.vars[index].value

    # ---- 0xFA net-var protocol ----
    def write_values(self, data, broadcast):
        """WriteNvValues: pairs (index, value); the first pair must carry the NVCRC (not in a broadcast), a read-only
        variable its current value, else nothing is written. Returns the indexes written."""
        pairs, pos = [], 0
        while pos < len(data):
            var = self.vars.get(struct.unpack_from('<H', data, pos)[0]) if pos + 2 <= len(data) else None
            if var is None or pos + 2 + len(var.value) > len(data):
                return []
            pairs.append((var.index, bytes(data[pos + 2:pos + 2 + len(var.value)])))
            pos += 2 + len(var.value)
        if not broadcast and (not pairs or pairs[0] != (NVCRC, self.value(NVCRC))):
            return []
        if any(i in READ_ONLY and v != self.value(i) for i, v in pairs):
            return []
        clock = {i: v[0] for i, v in pairs if i in CLOCK}
        if clock:
            t = self.now()
            fields = dict(zip(CLOCK, (t.year - 1970, t.month, t.day, t.hour, t.minute, t.second)))
            fields.update(clock)
            try:
                self.clock = (self.clock_fields_time(fields), time.monotonic())
            except ValueError:
                return []
        for i, v in pairs:
            if i == ADDRESS:
                self.address = struct.unpack('<H', v)[0]
                self.unregistered = False
            elif i not in CLOCK:
                self.vars[i].value = v
        return [i for i, _ in pairs]

    def netvar_payload(self, payload, broadcast):
        instr, data = payload[0], payload[1:]
        if instr == 3:
            written = self.write_values(data, broadcast)
            return None if broadcast else bytes([3]) + b''.join(struct.pack('<H', i) for i in written)
        if broadcast or len(data) % 2:
            return None
        indexes = struct.unpack('<%dH' % (len(data) // 2), data)
        if instr == 2:  # values in request order; stops at an unknown index
            out = bytearray([2])
            for i in indexes:
                if i not in self.vars:
                    break
                out += self.value(i)
            return bytes(out)
        if instr == 1 and len(indexes) == 1:  # a hole answers with its index only
            i = indexes[0]
            return bytes([1]) + (self.vars[i].descriptor() if i in self.vars else struct.pack('<H', i))
        return None

    def netvar_frame(self, f):
        n, flags = f[3], f[4]
        if len(f) < 17 + 3 * n:
            return None
        a, hops = struct.unpack_from('<H', f, 5)[0], f[8:8 + 3 * n]
        b, transaction = struct.unpack_from('<H', f, 8 + 3 * n)[0], f[11 + 3 * n:14 + 3 * n]
        broadcast = bool(flags & 0x04)
        to = a if flags & 0x08 else b  # an answer to a slave's request names the slave in A
        if not broadcast and to != self.address:
            return None
        payload = self.netvar_payload(f[14 + 3 * n:-2], broadcast)
        if payload is None:
            return None
        # the answer goes back along the route, every hop passed; A = the device, B = the rotor (0)
        passed = bytes(x | 0x80 if k % 3 == 2 else x for k, x in enumerate(hops))
        return self.netvar_build(0x09, to, passed, 0x80, transaction, payload)

    @staticmethod
    def netvar_build(flags, a, hops, mark, transaction, payload):
        body = bytes([len(hops) // 3, flags]) + struct.pack('<HB', a, 0) + hops + struct.pack('<HB', 0, mark) + \
            transaction + payload
        frame = b'\xfa' + struct.pack('<H', len(body) + 5) + body
        return frame + struct.pack('<H', crc16(frame))

    def registration_request(self):
        """Sent in the middle of second 59 (the driver listens from its start); from a slave (flags: PacketFomSlave),
        A = its address: 03 | 06 00 NVCRC | 0D 00 MAC1 | 0E 00 MAC2."""
        self.transaction = (self.transaction + 1) & 0xFF
        payload = bytes([3]) + b''.join(struct.pack('<H', i) + self.value(i) for i in (NVCRC, MAC1, MAC2))
        return self.netvar_build(0x08, self.address, b'', 0, bytes([self.transaction, 1, 1]), payload)

    # ---- 0x7E register protocol ----
    def register_write(self, reg, d):
        if reg == REG_CONFIG:  # window offset as bytes b2, b3, b0, b1, then data; offset 0 with data starts anew
            if len(d) < 4:
                return ILLEGAL_DATA_VALUE
            offset = d[2] | d[3] << 8 | d[0] << 16 | d[1] << 24
            data = d[4:]
            if offset + len(data) > CONFIG_SIZE or offset > len(self.config):
                return ILLEGAL_DATA_ADDRESS
            if offset == 0 and data:
                self.config = bytearray()
            self.config[offset:offset + len(data)] = data
            self.window = offset
            return 0
        if reg >= REG_RAM:
            x = reg - REG_RAM
            if x + len(d) > RAM_SIZE:
                return ILLEGAL_DATA_ADDRESS
            self.ram[x:x + len(d)] = d
            return 0
        value = int.from_bytes(d, 'little')
        if reg == REG_CALC_CRC and value == 0x1644:
            self.config_crc = crc16(self.config[:-2])
        elif reg == REG_APPLY and value == 0x1518:
            crc = crc16(self.config[:-2])
            ok = len(self.config) > 2 and self.config[-2:] in (struct.pack('>H', crc), struct.pack('<H', crc))
            self.error_flags = 0 if ok else 1
        elif reg == REG_DEBUG and value in DEBUG_STATES:
            self.state = DEBUG_STATES[value]
        elif reg in (REG_CALC_CRC, REG_APPLY, REG_DEBUG):
            return ILLEGAL_DATA_VALUE
        else:
            return ILLEGAL_DATA_ADDRESS
        return 0

    def register_read(self, reg, count):
        """Returns the data bytes or an error code."""
        if not 0 < count <= 64:
            return ILLEGAL_DATA_VALUE
        if reg == REG_WINDOW:
            if self.window == 0 and count in (2, 4):  # the length, big-endian (FB32 2 bytes, M12 4 bytes)
                return len(self.config).to_bytes(count, 'big')
            if self.window >= len(self.config):
                return ILLEGAL_DATA_ADDRESS
            data = bytes(self.config[self.window:self.window + count])
            self.window += len(data)
            return data
        if reg >= REG_RAM:
            x = reg - REG_RAM
            return bytes(self.ram[x:x + count]) if x + count <= RAM_SIZE else ILLEGAL_DATA_ADDRESS
        if reg == REG_CRC:
            return struct.pack('>H', self.config_crc)
        if reg == REG_FLAGS:
            return struct.pack('>H', self.error_flags)
        if reg == REG_STATE:
            return self.state.to_bytes(count, 'little')
        return ILLEGAL_DATA_ADDRESS

    def register_frame(self, f):
        """7E | 0x10|N F0 LEN 00 'F' 'S'/'R' | route: N-1 hops of 2 bytes, destination u16 | datagram | CRC | 7E."""
        n = f[1] & 0x0F
        head = 7 + 2 * n
        if n == 0 or len(f) < head + 5 or struct.unpack_from('<H', f, head - 2)[0] != self.address:
            return None
        command, d = bytes(f[5:7]), f[head:-3]
        reg = struct.unpack_from('<H', d)[0]
        if command == b'FS':
            result = self.register_write(reg, d[2:])
            answer = result if result else struct.pack('<HB', reg, len(d) - 2)
        elif command == b'FR' and len(d) == 3:
            result = self.register_read(reg, d[2])
            answer = result if isinstance(result, int) else struct.pack('<H', reg) + result
        else:
            answer = ILLEGAL_FUNCTION if command not in (b'FS', b'FR') else ILLEGAL_DATA_VALUE
        if isinstance(answer, int):
            answer = struct.pack('<HB', 0xFFFF, answer)
        packet = bytes([f[1], 0xF0, 6 + 2 * n + len(answer) + 2, 0]) + command + bytes(f[7:head]) + answer
        return b'\x7e' + packet + struct.pack('<H', crc16(packet)) + b'\x7e'

    # ---- framing ----
    def take_frame(self, buf):
        """Handles the frame at the start of buf. Returns (bytes used, answer) or None when more bytes are needed;
        a bad start or CRC uses 1 byte (resync)."""
        if buf[0] == 0x7E:
            if len(buf) < 4:
                return None
            total = buf[3] + 2
            if buf[2] != 0xF0 or total < 14:
                return 1, None
            if len(buf) < total:
                return None
            f = buf[:total]
            if f[-1] != 0x7E or struct.unpack_from('<H', f, total - 3)[0] != crc16(f[1:total - 3]):
                return 1, None
            return total, self.register_frame(f)
        if buf[0] == 0xFA:
            if len(buf) < 3:
                return None
            total = struct.unpack_from('<H', buf, 1)[0]
            if not 16 <= total <= 4096:
                return 1, None
            if len(buf) < total:
                return None
            f = buf[:total]
            if struct.unpack_from('<H', f, total - 2)[0] != crc16(f[:-2]):
                return 1, None
            return total, self.netvar_frame(f)
        return 1, None

    def run(self, port):
        fd = os.open(port, os.O_RDWR | os.O_NOCTTY)
        tty.setraw(fd)
        print('ready', flush=True)
        buf, last = bytearray(), time.monotonic()
        while True:
            if select.select([fd], [], [], 0.1)[0]:
                buf += os.read(fd, 4096)
                last = time.monotonic()
            while buf:
                taken = self.take_frame(buf)
                if taken is None:
                    if time.monotonic() - last < 0.5:
                        break
                    taken = 1, None  # a stale partial frame: resync
                del buf[:taken[0]]
                if taken[1]:
                    os.write(fd, taken[1])
            now = time.time()
            t = time.localtime(now)
            if self.unregistered and t.tm_sec == 59 and now % 1 >= 0.5 and self.requested_minute != t.tm_min:
                self.requested_minute = t.tm_min
                os.write(fd, self.registration_request())


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    p = argparse.ArgumentParser(description='Stand-in for the M12/FB32 controller on a serial port (pty).')
    p.add_argument('--port', required=True)
    p.add_argument('--table', default=os.path.join(here, 'netvars.txt'))
    p.add_argument('--address', type=int)
    p.add_argument('--unregistered', action='store_true')
    p.add_argument('--mac1')
    p.add_argument('--mac2')
    args = p.parse_args()
    Controller(args).run(args.port)


if __name__ == '__main__':
    sys.exit(main())
