"""A stand-in for SQL Server for the WxHelper tests and example.

It speaks just enough TDS 7.4 for System.Data.SqlClient (PRELOGIN without TLS, LOGIN7, SQL batches,
sp_executesql RPCs, transactions, attention) on 127.0.0.1:1433, and hands every statement, as written,
to SQLite. Usage: python3 stubs/sqlserver.py DBFILE -- DBFILE is made afresh from src/Sql/*.sql and
stubs/seed.sql, then served forever, one sqlite3 connection per client connection.
"""
import datetime
import glob
import os
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
SELECT = 0xC1  # DONE CurCmd of a SELECT: SqlClient leaves RecordsAffected alone for it


def b_varchar(s):
    b = s.encode('utf-16le')
    return bytes([len(b) // 2]) + b


def token(tok, body):  # a token with a USHORT length
    return bytes([tok]) + struct.pack('<H', len(body)) + body


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


def done(status, count=0, curcmd=0):
    return struct.pack('<BHHQ', 0xFD, status, curcmd, count)


def error(number, msg):
    text = msg.encode('utf-16le')
    body = struct.pack('<iBBH', number, 1, 16, len(text) // 2) + text
    return token(0xAA, body + b_varchar('stub') + b_varchar('') + struct.pack('<i', 1)) + done(DONE_ERROR)


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        self.pos += n
        if self.pos > len(self.data):
            raise ValueError('request ends early')
        return self.data[self.pos - n:self.pos]

    def int(self, n):
        return int.from_bytes(self.take(n), 'little')

    def skip_all_headers(self):
        self.take(self.int(4) - 4)


def read_param(r):
    """One RPC parameter value (TYPE_INFO then data) as a Python value for sqlite3."""
    t = r.int(1)
    if t in (0x26, 0x68, 0x6D, 0x6F):  # INTN, BITN, FLTN, DATETIMN
        r.int(1)
        b = r.take(r.int(1))
        if not b:
            return None
        if t == 0x6D:
            return struct.unpack('<d' if len(b) == 8 else '<f', b)[0]
        if t == 0x6F:
            days, ticks = struct.unpack('<iI', b) if len(b) == 8 else struct.unpack('<HH', b)
            ms = round(ticks * 10 / 3) if len(b) == 8 else ticks * 60000
            return stamp(datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ms))
        return int.from_bytes(b, 'little', signed=len(b) > 1)
    if t in (0x6A, 0x6C):  # DECIMALN, NUMERICN
        r.take(2)
        scale = r.int(1)
        b = r.take(r.int(1))
        if not b:
            return None
        v = int.from_bytes(b[1:], 'little') * (1 if b[0] else -1)
        return v / 10 ** scale if scale else v
    if t == 0x2A:  # DATETIME2N
        scale = r.int(1)
        b = r.take(r.int(1))
        if not b:
            return None
        return stamp(datetime.datetime(1, 1, 1) + datetime.timedelta(
            days=int.from_bytes(b[-3:], 'little'), seconds=int.from_bytes(b[:-3], 'little') / 10 ** scale))
    if t == 0xE7:  # NVARCHAR, PLP when NVARCHAR(MAX)
        maxlen = r.int(2)
        r.take(5)
        if maxlen == 0xFFFF:
            if r.int(8) == 0xFFFFFFFFFFFFFFFF:
                return None
            chunks = []
            while n := r.int(4):
                chunks.append(r.take(n))
            return b''.join(chunks).decode('utf-16le')
        n = r.int(2)
        return None if n == 0xFFFF else r.take(n).decode('utf-16le')
    if t == 0x63:  # NTEXT
        r.take(9)
        n = r.int(4)
        return None if n == 0xFFFFFFFF else r.take(n).decode('utf-16le')
    raise ValueError('unsupported parameter type 0x%02X' % t)


def stamp(d):
    return d.isoformat(' ', 'milliseconds')


def split(sql):
    """The statements of a batch, split at the semicolons that end one."""
    stmts, cur = [], ''
    for piece in sql.split(';'):
        cur += piece + ';'
        if sqlite3.complete_statement(cur):
            stmts.append(cur)
            cur = ''
    stmts.append(cur)
    return [s for s in stmts if s.strip(' \t\r\n;')]


def result_set(names, rows):
    """COLMETADATA and ROW tokens; each column's type is chosen from its values."""
    meta, cols = struct.pack('<BH', 0x81, len(names)), []
    for i, name in enumerate(names):
        vals = [row[i] for row in rows if row[i] is not None]
        kind = next((k for k in (bytes, str, float, int) if any(type(v) is k for v in vals)), str)
        if kind is int:
            size = 4 if all(-2 ** 31 <= v < 2 ** 31 for v in vals) else 8
            info = bytes([0x26, size])
        elif kind is float:
            size, info = 8, b'\x6D\x08'
        else:
            plp = any(len(encode(v, kind)) > 8000 for v in vals)
            size = 0xFFFF if plp else 8000
            info = (b'\xA5' if kind is bytes else b'\xE7') + struct.pack('<H', size) + (COLLATION if kind is str else b'')
        meta += struct.pack('<IH', 0, 1) + info + b_varchar(name[:128])
        cols.append((kind, size))
    out = [meta]
    for row in rows:
        out.append(b'\xD1')
        for v, (kind, size) in zip(row, cols):
            if kind in (int, float):
                out.append(b'\x00' if v is None else bytes([size]) + (
                    v.to_bytes(size, 'little', signed=True) if kind is int else struct.pack('<d', v)))
            elif size == 0xFFFF:  # PLP: total length, one chunk, terminator
                b = encode(v, kind)
                out.append(struct.pack('<q', -1) if b is None else struct.pack('<QI', len(b), len(b)) + b + bytes(4))
            else:
                b = encode(v, kind)
                out.append(b'\xFF\xFF' if b is None else struct.pack('<H', len(b)) + b)
    return b''.join(out)


def encode(v, kind):
    if v is None or isinstance(v, bytes):
        return v
    return str(v).encode('utf-16le' if kind is str else 'utf-8')


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


class Session(socketserver.BaseRequestHandler):
    def recv(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read_message(self):
        payload = b''
        while True:
            kind, status, length = struct.unpack('>BBH', self.recv(4))
            self.recv(4)
            payload += self.recv(length - 8)
            if status & 0x01:
                return kind, status, payload

    def send(self, data):  # as tabular result (0x04) packets of the negotiated size
        step = self.size - 8
        for i in range(0, len(data), step):
            chunk, last = data[i:i + step], i + step >= len(data)
            self.request.sendall(struct.pack('>BBHHBB', 0x04, last, len(chunk) + 8, 0, (i // step + 1) % 256, 0) + chunk)

    def handle(self):
        self.size, self.tran = 4096, 0
        self.db = sqlite3.connect(self.server.dbfile, isolation_level=None)
        try:
            while True:
                kind, status, payload = self.read_message()
                handler = {0x12: self.prelogin, 0x10: self.login, 0x01: self.batch, 0x03: self.rpc,
                           0x0E: self.tm, 0x06: lambda p: done(DONE_ATTN)}.get(kind)
                try:
                    reply = handler(payload) if handler else error(50000, 'unsupported packet type 0x%02X' % kind)
                except (sqlite3.Error, ValueError, struct.error) as e:
                    reply = error(50000, str(e))
                self.send(reply)
                if kind == 0x10:
                    self.size = self.new_size
        except (EOFError, OSError):
            pass
        finally:
            self.db.close()

    def prelogin(self, payload):
        options = [(0, bytes([16, 0, 0x03, 0xE8, 0, 0])), (1, b'\x02')]  # VERSION; ENCRYPTION: not supported
        head, body, offset = b'', b'', 5 * len(options) + 1
        for opt, value in options:
            head += struct.pack('>BHH', opt, offset + len(body), len(value))
            body += value
        return head + b'\xFF' + body

    def login(self, p):
        self.new_size = max(512, min(32767, struct.unpack_from('<I', p, 8)[0] or 4096))
        off, n = struct.unpack_from('<HH', p, 68)
        database = p[off:off + 2 * n].decode('utf-16le') or 'master'
        return b''.join([
            envchange(1, b_varchar(database), b_varchar('master')),
            envchange(7, bytes([5]) + COLLATION, b'\x00'),
            token(0xAD, b'\x01\x74\x00\x00\x04' + b_varchar('Microsoft SQL Server') + bytes([16, 0, 0x03, 0xE8])),
            envchange(4, b_varchar(str(self.new_size)), b_varchar('4096')),
            done(0)])

    def batch(self, payload):
        r = Reader(payload)
        r.skip_all_headers()
        return self.run(r.data[r.pos:].decode('utf-16le'), {})

    def rpc(self, payload):
        r = Reader(payload)
        r.skip_all_headers()
        n = r.int(2)
        name = {10: 'sp_executesql'}.get(r.int(2), '') if n == 0xFFFF else r.take(2 * n).decode('utf-16le')
        if name.lower().split('.')[-1] != 'sp_executesql':
            return error(2812, "Could not find stored procedure '%s'." % name)
        r.take(2)
        params = []
        while r.pos < len(r.data):
            pname = r.take(2 * r.int(1)).decode('utf-16le')
            r.take(1)
            params.append((pname, read_param(r)))
        return self.run(params[0][1], {pname[1:]: v for pname, v in params[2:]})

    def tm(self, payload):
        r = Reader(payload)
        r.skip_all_headers()
        request = r.int(2)
        if request == 5:  # begin: ENVCHANGE 8 with a new 8-byte transaction descriptor
            self.db.execute('BEGIN')
            self.tran += 1
            return envchange(8, bytes([8]) + struct.pack('<Q', self.tran), b'\x00') + done(0)
        if request in (7, 8):  # commit, rollback: ENVCHANGE 9, 10 with the old descriptor
            self.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
            return envchange(request + 2, b'\x00', bytes([8]) + struct.pack('<Q', self.tran)) + done(0)
        return error(50000, 'unsupported transaction request %d' % request)

    def run(self, sql, args):
        out, stmts = [], split(sql)
        for i, stmt in enumerate(stmts):
            more = DONE_MORE if i < len(stmts) - 1 else 0
            try:
                cur = self.db.execute(stmt, args)
                rows = cur.fetchall()
            except sqlite3.Error as e:
                out.append(error(102 if 'syntax error' in str(e) else 50000, str(e)))
                return b''.join(out)
            if cur.description:
                out += [result_set([d[0] for d in cur.description], rows), done(more | DONE_COUNT, len(rows), SELECT)]
            elif cur.rowcount >= 0:
                out.append(done(more | DONE_COUNT, cur.rowcount))
            else:
                out.append(done(more))
        return b''.join(out) or done(0)


def main():
    dbfile = sys.argv[1]
    if os.path.exists(dbfile):
        os.remove(dbfile)
    here = os.path.dirname(os.path.abspath(__file__))
    db = sqlite3.connect(dbfile)
    for path in sorted(glob.glob(os.path.join(here, '..', 'src', 'Sql', '*.sql'))) + [os.path.join(here, 'seed.sql')]:
        with open(path, encoding='utf-8-sig') as f:
            db.executescript(f.read())
    db.close()
    server = Server(('127.0.0.1', 1433), Session)
    server.dbfile = dbfile
    server.serve_forever()


if __name__ == '__main__':
    main()
