#!/usr/bin/env python3
"""Stand-in for a SQL Server that holds other accounting programs' ledgers.

It speaks TDS 7.x as Mono's SqlClient does (prelogin answered with encryption not supported,
login7 checked against its own users, SQL batches, RPC sp_executesql with parameters, one thread
per connection) on 127.0.0.1,14330, and runs the importer's SQL on SQLite databases built from the
scripts in data/ (one script per database). Only the T-SQL the importer sends is translated:
TOP n, USE db, STUFF((... FOR XML PATH('')),1,1,''), CONVERT(varchar(n), x); [brackets] SQLite
reads itself. Each column goes out in the SQL Server type its script declares (tinyint, smallint,
int, bit, real, float, money, datetime, nvarchar), so the readers' typed getters work.
"""
import datetime
import os
import re
import socket
import sqlite3
import struct
import sys
import threading

HOST, PORT = "127.0.0.1", int(os.environ.get("SQLSTUB_PORT", "14330"))
USERS = {"sa": "Lemon#2026", "reader": "read0nly"}
DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS, LCID 1033
PACKET_SIZE = 4096

DATABASES = {}  # name (lower case) -> (path, {table: {column: declared type}})
TABLES = re.compile(r"\b(?:from|join)\s+\[?(\w+)\]?", re.I)


def column_types(sql, tables):
    """Declared types of the columns of the tables a query names; the first table named wins."""
    types = {}
    for table in TABLES.findall(sql):
        for column, declared in tables.get(table.lower(), {}).items():
            types.setdefault(column, declared)
    return types


def log(line):
    print(datetime.datetime.now().strftime("%H:%M:%S ") + line, flush=True)


def build_databases(folder):
    target = os.path.join(os.environ.get("SQLSTUB_DIR", "/tmp"), "sqlstub-%d" % PORT)
    os.makedirs(target, exist_ok=True)
    for script in sorted(os.listdir(folder)):
        if not script.endswith(".sql"):
            continue
        name = script[:-4]
        path = os.path.join(target, name + ".db")
        if os.path.exists(path):
            os.remove(path)
        db = sqlite3.connect(path)
        with open(os.path.join(folder, script), encoding="utf-8") as f:
            db.executescript(f.read())
        tables = {}
        for (table,) in db.execute("select name from sqlite_master where type='table'"):
            tables[table.lower()] = {c[1].lower(): c[2].lower() for c in db.execute("pragma table_info([%s])" % table)}
        db.commit()
        db.close()
        DATABASES[name.lower()] = (path, tables)
    log("databases: " + ", ".join(sorted(DATABASES)))


# ---- T-SQL the importer sends, in SQLite terms --------------------------------------------------

STUFF = re.compile(r"STUFF\(\(\s*select\s+distinct\s+','\s*\+\s*(.+?)\s+from\s+(.+?)\s+for\s+xml\s+path\(''\)\s*\),\s*1\s*,\s*1\s*,\s*''\)", re.I | re.S)
CONVERT = re.compile(r"CONVERT\(\s*n?varchar\(\s*\d+\s*\)\s*,\s*([^()]+?)\)", re.I)
TOP = re.compile(r"^\s*select\s+top\s+(\d+)\s+(.*)$", re.I | re.S)
USE = re.compile(r"^\s*use\s+\[?(\w+)\]?\s*;?\s*(.*)$", re.I | re.S)


def translate(sql, database):
    use = USE.match(sql)
    if use:
        database, sql = use.group(1), use.group(2)
    sql = STUFF.sub(lambda m: "(select group_concat(v, ',') from (select distinct %s as v from %s order by v))" % (m.group(1), m.group(2)), sql)
    sql = CONVERT.sub(r"CAST(\1 AS TEXT)", sql)
    top = TOP.match(sql)
    if top:
        sql = "select %s limit %s" % (top.group(2).rstrip().rstrip(";"), top.group(1))
    return sql, database


# ---- TDS encoding -------------------------------------------------------------------------------

def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def token_done(status=0, count=0, token=0xFD, command=0xC1):
    return struct.pack("<BHHQ", token, status, command, count)


def token_error(number, message, klass=16):
    body = struct.pack("<iBB", number, 1, klass) + us_varchar(message) + b_varchar("LEMONSTUB") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def token_envchange(kind, new, old=b""):
    body = bytes([kind]) + new + old
    return struct.pack("<BH", 0xE3, len(body)) + body


# SQL Server types by declared type: (TDS type, length, tag)
FIXED = {
    "tinyint": (0x26, 1, "int"), "smallint": (0x26, 2, "int"), "int": (0x26, 4, "int"),
    "integer": (0x26, 4, "int"), "bigint": (0x26, 8, "int"), "bit": (0x68, 1, "bit"),
    "real": (0x6D, 4, "float"), "float": (0x6D, 8, "float"), "money": (0x6E, 8, "money"),
    "datetime": (0x6F, 8, "datetime"),
}
AGGREGATE = re.compile(r"^(?:max|min)\(\s*(?:\w+\.)?(\w+)\s*\)$", re.I)


def column_type(name, values, types):
    declared = types.get(name.lower())
    aggregate = AGGREGATE.match(name)
    if declared is None and aggregate:
        declared = types.get(aggregate.group(1).lower())
    if declared is not None:
        declared = declared.split("(")[0].strip()
        if declared in FIXED:
            return FIXED[declared]
        if declared:
            return (0xE7, 8000, "text")
    sample = next((v for v in values if v is not None), None)
    if isinstance(sample, bool):
        return FIXED["bit"]
    if isinstance(sample, int):
        return FIXED["int"] if -2**31 <= sample < 2**31 else FIXED["bigint"]
    if isinstance(sample, float):
        return FIXED["float"]
    return (0xE7, 8000, "text")


def encode_value(kind, value):
    tds, length, tag = kind
    if tds == 0xE7:
        if value is None:
            return b"\xff\xff"
        data = str(value).encode("utf-16-le")
        return struct.pack("<H", len(data)) + data
    if value is None:
        return b"\x00"
    if tag == "int":
        return bytes([length]) + int(value).to_bytes(length, "little", signed=length > 1)
    if tag == "bit":
        return b"\x01" + bytes([1 if value else 0])
    if tag == "float":
        return bytes([length]) + struct.pack("<f" if length == 4 else "<d", float(value))
    if tag == "money":
        cents = int(round(float(value) * 10000))
        return b"\x08" + struct.pack("<iI", cents >> 32, cents & 0xFFFFFFFF)
    if tag == "datetime":
        if isinstance(value, str):
            value = datetime.datetime.fromisoformat(value)
        delta = value - datetime.datetime(1900, 1, 1)
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b"\x08" + struct.pack("<iI", delta.days, ticks)
    raise ValueError(tag)


def result_tokens(description, rows, types):
    kinds = [column_type(d[0], [r[i] for r in rows], types) for i, d in enumerate(description)]
    meta = struct.pack("<BH", 0x81, len(kinds))
    for (name, *_), kind in zip(description, kinds):
        meta += struct.pack("<IH", 0, 0x0009)  # user type; nullable, read-write unknown
        if kind[0] == 0xE7:
            meta += bytes([0xE7]) + struct.pack("<H", kind[1]) + COLLATION
        else:
            meta += bytes([kind[0], kind[1]])
        meta += b_varchar(name)
    body = bytearray(meta)
    for row in rows:
        body += b"\xd1" + b"".join(encode_value(k, v) for k, v in zip(kinds, row))
    return bytes(body)


# ---- TDS decoding -------------------------------------------------------------------------------

def read_type_value(data, pos):
    """Reads a TYPE_INFO and its value (RPC parameters); returns (value, new position)."""
    tds = data[pos]
    pos += 1
    if tds in (0xE7, 0xA7, 0xEF, 0xAF):  # nvarchar, varchar, nchar, char
        maxlen = struct.unpack_from("<H", data, pos)[0]
        pos += 2 + 5
        wide = tds in (0xE7, 0xEF)
        if maxlen == 0xFFFF:  # PLP
            total = struct.unpack_from("<Q", data, pos)[0]
            pos += 8
            chunks = b""
            if total != 0xFFFFFFFFFFFFFFFF:
                while True:
                    size = struct.unpack_from("<I", data, pos)[0]
                    pos += 4
                    if size == 0:
                        break
                    chunks += data[pos:pos + size]
                    pos += size
                return chunks.decode("utf-16-le" if wide else "latin-1"), pos
            return None, pos
        size = struct.unpack_from("<H", data, pos)[0]
        pos += 2
        if size == 0xFFFF:
            return None, pos
        return data[pos:pos + size].decode("utf-16-le" if wide else "latin-1"), pos + size
    if tds in (0x26, 0x68, 0x6D):  # intn, bitn, fltn
        pos += 1
        size = data[pos]
        pos += 1
        raw = data[pos:pos + size]
        pos += size
        if size == 0:
            return None, pos
        if tds == 0x26:
            return int.from_bytes(raw, "little", signed=True), pos
        if tds == 0x68:
            return raw[0] != 0, pos
        return struct.unpack("<f" if size == 4 else "<d", raw)[0], pos
    raise ValueError("parameter type 0x%02x is not supported by the stand-in" % tds)


def parse_rpc(data):
    pos = struct.unpack_from("<I", data, 0)[0]  # ALL_HEADERS
    if struct.unpack_from("<H", data, pos)[0] == 0xFFFF:
        proc = struct.unpack_from("<H", data, pos + 2)[0]
        pos += 4
    else:
        n = struct.unpack_from("<H", data, pos)[0]
        proc = data[pos + 2:pos + 2 + n * 2].decode("utf-16-le")
        pos += 2 + n * 2
    pos += 2  # option flags
    params = []
    while pos < len(data):
        n = data[pos]
        name = data[pos + 1:pos + 1 + n * 2].decode("utf-16-le")
        pos += 1 + n * 2 + 1  # name, status flags
        value, pos = read_type_value(data, pos)
        params.append((name, value))
    if proc not in (10, "sp_executesql"):
        raise ValueError("only sp_executesql is supported by the stand-in")
    sql = params[0][1]
    named = {name.lstrip("@"): value for name, value in params[2:]}
    return sql, named


class Connection(threading.Thread):
    def __init__(self, sock):
        super().__init__(daemon=True)
        self.sock = sock
        self.database = "master"

    def receive(self):
        kind, data = None, b""
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.recv_exact(length - 8) or b""
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        chunks = b""
        while len(chunks) < n:
            chunk = self.sock.recv(n - len(chunks))
            if not chunk:
                return None
            chunks += chunk
        return chunks

    def send(self, kind, payload):
        size = PACKET_SIZE - 8
        parts = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for number, part in enumerate(parts, 1):
            status = 0x01 if number == len(parts) else 0x00
            self.sock.sendall(struct.pack(">BBHHBB", kind, status, len(part) + 8, 0, number % 256, 0) + part)

    def run(self):
        try:
            while True:
                kind, data = self.receive()
                if kind is None:
                    break
                if kind == 0x12:
                    self.prelogin()
                elif kind == 0x10:
                    if not self.login(data):
                        break
                elif kind == 0x01:
                    header = struct.unpack_from("<I", data, 0)[0]
                    self.execute(data[header:].decode("utf-16-le"), {}, rpc=False)
                elif kind == 0x03:
                    try:
                        sql, params = parse_rpc(data)
                    except Exception as error:
                        self.send(0x04, token_error(50000, str(error)) + token_done(0x0002))
                        continue
                    self.execute(sql, params, rpc=True)
                elif kind == 0x06:
                    self.send(0x04, token_done(0x0020))
                else:
                    self.send(0x04, token_error(50000, "packet type 0x%02x is not supported" % kind) + token_done(0x0002))
        except (ConnectionError, OSError):
            pass
        finally:
            self.sock.close()

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        self.send(0x04, head + b"\xff" + body)

    def login(self, data):
        tds_version = struct.unpack_from("<I", data, 4)[0]

        def field(index):
            offset, length = struct.unpack_from("<HH", data, 36 + index * 4)
            return data[offset:offset + length * 2]

        user = field(1).decode("utf-16-le")
        password = bytes(((b ^ 0xA5) >> 4 | ((b ^ 0xA5) << 4 & 0xF0)) for b in field(2)).decode("utf-16-le")
        database = field(8).decode("utf-16-le") or "master"
        if USERS.get(user) != password:
            log("login refused for " + user)
            self.send(0x04, token_error(18456, "Login failed for user '%s'." % user, 14) + token_done(0x0002))
            return False
        if database.lower() not in DATABASES and database.lower() != "master":
            self.send(0x04, token_error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database, 11) + token_done(0x0002))
            return False
        self.database = database
        ack = bytes([1]) + struct.pack(">I", tds_version) + b_varchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
        payload = (token_envchange(1, b_varchar(database), b_varchar("master"))
                   + token_envchange(7, bytes([len(COLLATION)]) + COLLATION, b"\x00")
                   + token_envchange(2, b_varchar("us_english"), b_varchar(""))
                   + token_envchange(4, b_varchar(str(PACKET_SIZE)), b_varchar(str(PACKET_SIZE)))
                   + struct.pack("<BH", 0xAD, len(ack)) + ack
                   + token_done())
        self.send(0x04, payload)
        log("login %s to %s" % (user, database))
        return True

    def execute(self, sql, params, rpc):
        translated, database = translate(sql, self.database)
        log("sql [%s] %s" % (database, " ".join(sql.split())))
        try:
            path, tables = DATABASES[database.lower()]
            types = column_types(translated, tables)
            db = sqlite3.connect(path)
            try:
                cursor = db.execute(translated, params)
                rows = cursor.fetchall()
                description = cursor.description
            finally:
                db.close()
            body = result_tokens(description, rows, types) if description else b""
            done = token_done(0x0010, len(rows), 0xFF if rpc else 0xFD)
            tail = (b"\x79" + struct.pack("<i", 0) + token_done(0, 0, 0xFE, 0xE0)) if rpc else b""
            self.send(0x04, body + done + tail)
        except Exception as error:
            log("error: %s in %s" % (error, translated))
            self.send(0x04, token_error(50000, str(error)) + token_done(0x0002, 0, 0xFE if rpc else 0xFD))


def main():
    build_databases(sys.argv[1] if len(sys.argv) > 1 else DATA)
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((HOST, PORT))
    server.listen(16)
    log("listening on %s,%d" % (HOST, PORT))
    while True:
        sock, _ = server.accept()
        Connection(sock).start()


if __name__ == "__main__":
    main()
