"""Stand-in for one plant's SQL Server and its Agent: python3 stubs/sqlserver.py PORT FILE...

Listens on 127.0.0.1:PORT with one in-memory SQLite database, into which the FILEs' batches (split by
GO lines) are run; a CREATE PROCEDURE batch is kept by name with its parameters. Speaks the part of
TDS 7.4 that SqlClient uses through DataUtils. msdb.dbo.sp_start_job only prints that the job started.
"""
import re, socketserver, sqlite3, struct, sys, threading

sqlite3.register_converter("BIT", lambda b: b not in (b"0", b"0.0"))
db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None,
                     detect_types=sqlite3.PARSE_DECLTYPES)
lock = threading.Lock()
procedures = {}


def run_file(path):
    for batch in re.split(r"(?im)^\s*GO\s*$", open(path).read()):
        create = re.match(r"\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)", batch, re.I | re.S)
        if create:
            procedures[create[1].lower()] = (re.findall(r"@(\w+)", create[2]), create[3].strip())
        elif batch.strip():
            db.executescript(batch)


def call(name, args):
    """Runs a kept procedure or the Agent's sp_start_job with the named arguments."""
    name = name.split(".")[-1]
    if name.lower() == "sp_start_job" and "job_name" in args:
        print("Job '%s' started successfully." % args["job_name"], flush=True)
        return []
    if name.lower() not in procedures:
        raise ValueError("Could not find stored procedure '%s'." % name)
    names, body = procedures[name.lower()]
    for p in names:
        if p not in args:
            raise ValueError("Procedure or function '%s' expects parameter '@%s', which was not supplied." % (name, p))
    return run(body, args)


def run(sql, args):
    """Runs one statement; gives (columns, rows) for a result, else the count of rows changed."""
    exec_ = re.match(r"\s*EXEC(?:UTE)?\s+([\w.]+)(.*)", sql, re.I | re.S)
    if exec_:
        literals = re.findall(r"@(\w+)\s*=\s*(N?'(?:[^']|'')*'|[^,\s]+)", exec_[2])
        return call(exec_[1], {k: db.execute("SELECT " + re.sub(r"^N'", "'", v)).fetchone()[0]
                               for k, v in literals})
    cursor = db.execute(sql, args)
    if cursor.description is None:
        return [cursor.rowcount]
    return [([d[0] for d in cursor.description], cursor.fetchall())]


def ucs2(s, width=1):
    data = str(s).encode("utf-16-le")
    return struct.pack("<B" if width == 1 else "<H", len(data) // 2) + data


COLLATION = b"\x09\x04\xd0\x00\x34"
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x1, 0x2, 0x10


def done(status, count=0, token=0xFD):
    return struct.pack("<BHHQ", token, status, 0, count)


def result(columns, rows):
    """COLMETADATA and ROW tokens; a column's type comes from its first value that is not NULL."""
    kinds = []
    for i in range(len(columns)):
        value = next((r[i] for r in rows if r[i] is not None), "")
        kinds.append(bool if isinstance(value, bool) else int if isinstance(value, int) else str)
    out = struct.pack("<BH", 0x81, len(columns))
    for name, kind in zip(columns, kinds):
        info = {bool: b"\x68\x01", int: b"\x26\x08", str: b"\xe7\x40\x1f" + COLLATION}[kind]
        out += struct.pack("<IH", 0, 1) + info + ucs2(name)
    for row in rows:
        out += b"\xd1"
        for value, kind in zip(row, kinds):
            if value is None:
                out += b"\xff\xff" if kind is str else b"\x00"
            elif kind is str:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
            else:
                out += struct.pack("<BB", 1, value) if kind is bool else struct.pack("<Bq", 8, value)
    return out + done(DONE_MORE | DONE_COUNT, len(rows))


def reply(outcomes, token):
    out = b""
    for outcome in outcomes:
        out += result(*outcome) if isinstance(outcome, tuple) else done(DONE_MORE | DONE_COUNT, outcome)
    return out + done(0, 0, token)


def error(message):
    text = ucs2(message, 2) + ucs2("PYRefresh") + ucs2("") + struct.pack("<i", 1)
    return struct.pack("<BHiBB", 0xAA, 6 + len(text), 50000, 1, 16) + text + done(DONE_ERROR)


def read_value(data, pos):
    """Reads one RPC parameter's TYPE_INFO and value (INTN, BITN, NVARCHAR); gives (value, pos)."""
    type_ = data[pos]
    if type_ in (0x26, 0x68):
        size = data[pos + 2]
        value = int.from_bytes(data[pos + 3:pos + 3 + size], "little", signed=True) if size else None
        return (bool(value) if type_ == 0x68 and size else value), pos + 3 + size
    if type_ != 0xE7:
        raise ValueError("Parameter type 0x%02X is not supported." % type_)
    pos += 8  # past the maximum length and the collation
    size, pos = struct.unpack_from("<H", data, pos)[0], pos + 2
    if size == 0xFFFF:
        return None, pos
    return data[pos:pos + size].decode("utf-16-le"), pos + size


def rpc(data):
    pos = struct.unpack_from("<I", data)[0]  # past ALL_HEADERS
    size, pos = struct.unpack_from("<H", data, pos)[0], pos + 2
    if size == 0xFFFF:
        name, pos = {10: "sp_executesql"}.get(struct.unpack_from("<H", data, pos)[0], "?"), pos + 2
    else:
        name, pos = data[pos:pos + 2 * size].decode("utf-16-le"), pos + 2 * size
    pos += 2
    params = []
    while pos < len(data):
        size = data[pos]
        key = data[pos + 1:pos + 1 + 2 * size].decode("utf-16-le").lstrip("@")
        value, pos = read_value(data, pos + 2 + 2 * size)
        params.append((key, value))
    if name.lower() == "sp_executesql":
        # the statement and its parameter declarations come first, then the values
        return run(params[0][1], dict(params[2:]))
    return call(name, dict(params))


def prelogin():
    # VERSION and ENCRYPTION options, then the terminator; encryption is not supported
    return struct.pack(">BHHBHHB", 0, 11, 6, 1, 17, 1, 0xFF) + bytes([15, 0, 0x07, 0xD0, 0, 0]) + b"\x02"


def login():
    ack = struct.pack("<B", 1) + struct.pack(">I", 0x74000004) + ucs2("PYRefresh") + bytes([15, 0, 0, 0])
    env = struct.pack("<B", 7) + bytes([5]) + COLLATION + bytes([0])
    return (struct.pack("<BH", 0xE3, len(env)) + env + struct.pack("<BH", 0xAD, len(ack)) + ack
            + done(0))


class Session(socketserver.BaseRequestHandler):
    def handle(self):
        while True:
            data = b""
            while True:
                header = self.recv(8)
                if not header:
                    return
                kind, status, length = struct.unpack(">BBH", header[:4])
                data += self.recv(length - 8)
                if status & 1:
                    break
            try:
                with lock:
                    if kind == 0x12:
                        out = prelogin()
                    elif kind == 0x10:
                        out = login()
                    elif kind == 0x03:
                        out = reply(rpc(data), 0xFE)
                    elif kind == 0x01:
                        out = reply(run(data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le"), {}), 0xFD)
                    else:
                        out = done(0x20)
            except Exception as ex:
                out = error(str(ex))
            self.send(out)

    def recv(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send(self, out):
        chunks = [out[i:i + 4088] for i in range(0, len(out), 4088)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            last = 1 if number == len(chunks) else 0
            self.request.sendall(struct.pack(">BBHHBB", 4, last, len(chunk) + 8, 0, number % 256, 0) + chunk)


if __name__ == "__main__":
    for path in sys.argv[2:]:
        run_file(path)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Session)
    server.daemon_threads = True
    print("Listening on 127.0.0.1:%s" % sys.argv[1], flush=True)
    server.serve_forever()
