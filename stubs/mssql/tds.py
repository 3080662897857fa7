#!/usr/bin/python3
"""Stand-in for Microsoft SQL Server (see README.md).

A TDS 7.4 listener on 127.0.0.1 that hands every request to PostgreSQL: LOGIN7 opens a
PostgreSQL session as the login's user and password on the login's database; SQL batches and
sp_executesql statements are rewritten from the T-SQL that SqlClient and EF6's SQL Server
provider write into PostgreSQL; RPC calls of other names call the PostgreSQL function of that
name (OUT parameters answer OUTPUT parameters, refcursors become result sets).

Usage: tds.py --port 14330 --pg-port 55432 --default-db SELVARO
"""
import argparse
import datetime
import decimal
import re
import socketserver
import struct
import sys
import uuid

import psycopg2
import psycopg2.extras

psycopg2.extras.register_uuid()

# packet and token codes of TDS
PT_BATCH, PT_RPC, PT_ATTENTION, PT_REPLY, PT_TM, PT_LOGIN7, PT_PRELOGIN = 1, 3, 6, 4, 14, 16, 18
TK_COLMETADATA, TK_ROW, TK_ERROR, TK_LOGINACK, TK_ENVCHANGE = 0x81, 0xD1, 0xAA, 0xAD, 0xE3
TK_RETURNSTATUS, TK_RETURNVALUE, TK_DONE, TK_DONEPROC, TK_DONEINPROC = 0x79, 0xAC, 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
CMD = {'SELECT': 0xC1, 'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5}
# TDS types
INTN, BITN, DECIMALN, NUMERICN, FLTN, MONEYN, GUID = 0x26, 0x68, 0x6A, 0x6C, 0x6D, 0x6E, 0x24
DATETIMN, DATEN, TIMEN, DATETIME2N, DATETIMEOFFSETN = 0x6F, 0x28, 0x29, 0x2A, 0x2B
BIGVARBIN, BIGVARCHR, BIGBINARY, BIGCHAR, NVARCHAR, NCHAR = 0xA5, 0xA7, 0xAD, 0xAF, 0xE7, 0xEF
IMAGE, TEXT, NTEXT = 0x22, 0x23, 0x63  # SqlClient sends long strings as ntext
COLLATION = b'\x09\x04\xd0\x00\x34'
PACKET = 4096
EPOCH1900 = datetime.datetime(1900, 1, 1)
DATE1 = datetime.date(1, 1, 1)
PLP_NULL = 0xFFFFFFFFFFFFFFFF


def bvarchar(s):
    b = s.encode('utf-16-le')
    return bytes([len(s)]) + b


def usvarchar(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16-le')


class Reader:
    def __init__(self, data):
        self.d, self.p = data, 0

    def take(self, n):
        v = self.d[self.p:self.p + n]
        self.p += n
        return v

    def u8(self): return self.take(1)[0]
    def u16(self): return struct.unpack('<H', self.take(2))[0]
    def u32(self): return struct.unpack('<I', self.take(4))[0]
    def u64(self): return struct.unpack('<Q', self.take(8))[0]
    def bvarchar(self): return self.take(self.u8() * 2).decode('utf-16-le')
    def more(self): return self.p < len(self.d)


# ---- values: wire <-> python ------------------------------------------------------------------

def read_typeinfo(r):
    t = r.u8()
    info = {'type': t}
    if t in (INTN, BITN, FLTN, MONEYN, GUID, DATETIMN):
        info['len'] = r.u8()
    elif t in (DECIMALN, NUMERICN):
        info['len'], info['prec'], info['scale'] = r.u8(), r.u8(), r.u8()
    elif t in (TIMEN, DATETIME2N, DATETIMEOFFSETN):
        info['scale'] = r.u8()
    elif t == DATEN:
        pass
    elif t in (BIGVARBIN, BIGBINARY):
        info['len'] = r.u16()
    elif t in (BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR):
        info['len'] = r.u16()
        info['collation'] = r.take(5)
    elif t in (IMAGE, TEXT, NTEXT):
        info['len'] = r.u32()
        if t != IMAGE:
            info['collation'] = r.take(5)
    else:
        raise ValueError('TDS type 0x%02x is not served' % t)
    return info


def write_typeinfo(info):
    t = info['type']
    out = bytes([t])
    if t in (INTN, BITN, FLTN, MONEYN, GUID, DATETIMN):
        out += bytes([info['len']])
    elif t in (DECIMALN, NUMERICN):
        out += bytes([17, info['prec'], info['scale']])
    elif t in (TIMEN, DATETIME2N, DATETIMEOFFSETN):
        out += bytes([info['scale']])
    elif t in (BIGVARBIN, BIGBINARY):
        out += struct.pack('<H', info['len'])
    elif t in (BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR):
        out += struct.pack('<H', info['len']) + info.get('collation', COLLATION)
    return out


def read_plp(r):
    total = r.u64()
    if total == PLP_NULL:
        return None
    chunks = []
    while True:
        n = r.u32()
        if n == 0:
            return b''.join(chunks)
        chunks.append(r.take(n))


def time_len(scale):
    return 3 if scale <= 2 else 4 if scale <= 4 else 5


def read_value(r, info):
    t = info['type']
    if t in (BIGVARBIN, BIGVARCHR, NVARCHAR) and info['len'] == 0xFFFF:
        raw = read_plp(r)
    elif t in (BIGVARBIN, BIGBINARY, BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR):
        n = r.u16()
        raw = None if n == 0xFFFF else r.take(n)
    elif t in (IMAGE, TEXT, NTEXT):
        n = r.u32()
        raw = None if n == 0xFFFFFFFF else r.take(n)
    else:
        n = r.u8()
        raw = None if n == 0 else r.take(n)
    if raw is None:
        return None
    if t in (NVARCHAR, NCHAR, NTEXT):
        return raw.decode('utf-16-le')
    if t in (BIGVARCHR, BIGCHAR, TEXT):
        return raw.decode('cp1252')
    if t in (BIGVARBIN, BIGBINARY, IMAGE):
        return bytes(raw)
    if t == INTN:
        return int.from_bytes(raw, 'little', signed=len(raw) > 1)
    if t == BITN:
        return raw[0] != 0
    if t == FLTN:
        return struct.unpack('<d' if len(raw) == 8 else '<f', raw)[0]
    if t == GUID:
        return uuid.UUID(bytes_le=bytes(raw))
    if t in (DECIMALN, NUMERICN):
        v = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-info['scale'])
        return v if raw[0] == 1 else -v
    if t == MONEYN:
        hi, lo = struct.unpack('<iI', raw) if len(raw) == 8 else (0, struct.unpack('<i', raw)[0])
        return decimal.Decimal((hi << 32) + lo).scaleb(-4)
    if t == DATETIMN:
        if len(raw) == 4:
            days, mins = struct.unpack('<HH', raw)
            return EPOCH1900 + datetime.timedelta(days=days, minutes=mins)
        days, ticks = struct.unpack('<iI', raw)
        return EPOCH1900 + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    if t == DATEN:
        return DATE1 + datetime.timedelta(days=int.from_bytes(raw, 'little'))
    if t in (TIMEN, DATETIME2N, DATETIMEOFFSETN):
        tl = time_len(info['scale'])
        units = int.from_bytes(raw[:tl], 'little')
        us = units * 10 ** 6 // 10 ** info['scale']
        tod = datetime.timedelta(microseconds=us)
        if t == TIMEN:
            return (datetime.datetime.min + tod).time()
        day = DATE1 + datetime.timedelta(days=int.from_bytes(raw[tl:tl + 3], 'little'))
        return datetime.datetime.combine(day, datetime.time()) + tod
    raise ValueError('TDS type 0x%02x is not served' % t)


def write_plp(b):
    if b is None:
        return struct.pack('<Q', PLP_NULL)
    out = struct.pack('<Q', len(b))
    if b:
        out += struct.pack('<I', len(b)) + b
    return out + struct.pack('<I', 0)


def write_value(info, v):
    t = info['type']
    if t in (BIGVARBIN, BIGBINARY, BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR):
        if v is not None:
            if t in (NVARCHAR, NCHAR):
                v = str(v).encode('utf-16-le')
            elif t in (BIGVARCHR, BIGCHAR):
                v = str(v).encode('cp1252', 'replace')
            else:
                v = bytes(v)
        if info['len'] == 0xFFFF:
            return write_plp(v)
        if v is None:
            return b'\xff\xff'
        return struct.pack('<H', len(v)) + v
    if v is None:
        return b'\x00'
    if t == INTN:
        n = info['len']
        return bytes([n]) + int(v).to_bytes(n, 'little', signed=n > 1)
    if t == BITN:
        return b'\x01' + (b'\x01' if v else b'\x00')
    if t == FLTN:
        return bytes([info['len']]) + struct.pack('<d' if info['len'] == 8 else '<f', float(v))
    if t == GUID:
        return b'\x10' + (v if isinstance(v, uuid.UUID) else uuid.UUID(str(v))).bytes_le
    if t in (DECIMALN, NUMERICN):
        n = int(decimal.Decimal(v).scaleb(info['scale']).to_integral_value())
        return b'\x11' + (b'\x01' if n >= 0 else b'\x00') + abs(n).to_bytes(16, 'little')
    if t == DATETIMN:
        d = v - EPOCH1900
        ticks = round((d.seconds + d.microseconds / 10 ** 6) * 300)
        return b'\x08' + struct.pack('<iI', d.days, ticks)
    if t == DATEN:
        return b'\x03' + (v - DATE1).days.to_bytes(3, 'little')
    if t == DATETIME2N:
        if isinstance(v, datetime.date) and not isinstance(v, datetime.datetime):
            v = datetime.datetime.combine(v, datetime.time())
        v = v.replace(tzinfo=None)
        tl = time_len(info['scale'])
        us = (v.hour * 3600 + v.minute * 60 + v.second) * 10 ** 6 + v.microsecond
        units = us * 10 ** info['scale'] // 10 ** 6
        return bytes([tl + 3]) + units.to_bytes(tl, 'little') + (v.date() - DATE1).days.to_bytes(3, 'little')
    raise ValueError('TDS type 0x%02x is not served' % t)


def column_info(oid, values, desc, tinyint_oid):
    """The SQL Server type a PostgreSQL result column comes back as."""
    if oid == tinyint_oid:
        return {'type': INTN, 'len': 1}
    if oid == 21:
        return {'type': INTN, 'len': 2}
    if oid in (23, 20, 26):  # int, and COUNT(*) which SQL Server gives as int
        return {'type': INTN, 'len': 4}
    if oid == 16:
        return {'type': BITN, 'len': 1}
    if oid == 1700:
        scale = desc.scale if desc.scale is not None and desc.scale >= 0 else max(
            [-v.as_tuple().exponent for v in values if v is not None and v.is_finite()] + [0])
        return {'type': DECIMALN, 'prec': 38, 'scale': scale}
    if oid in (700, 701):
        return {'type': FLTN, 'len': 8}
    if oid == 2950:
        return {'type': GUID, 'len': 16}
    if oid in (1114, 1184):
        return {'type': DATETIME2N, 'scale': 7}
    if oid == 1082:
        return {'type': DATEN}
    if oid == 17:
        big = any(v is not None and len(v) > 8000 for v in values)
        return {'type': BIGVARBIN, 'len': 0xFFFF if big else 8000}
    big = any(v is not None and len(str(v)) > 4000 for v in values)
    return {'type': NVARCHAR, 'len': 0xFFFF if big else 8000}


# ---- T-SQL -> PostgreSQL ---------------------------------------------------------------------

TOKEN = re.compile(r"""(?P<ws>\s+)|(?P<str>N?'(?:[^']|'')*')|(?P<br>\[(?:[^\]]|\]\])*\])|(?P<dq>"(?:[^"]|"")*")
  |(?P<var>@@?\w+)|(?P<num>\d+(?:\.\d+)?)|(?P<word>[A-Za-z_][\w$#]*)|(?P<op><>|<=|>=|!=|\S)""", re.X)
TYPES = {'bit': 'boolean', 'nvarchar': 'text', 'varchar': 'text', 'nchar': 'text', 'char': 'text',
         'ntext': 'text', 'datetime': 'timestamp', 'datetime2': 'timestamp', 'smalldatetime': 'timestamp',
         'uniqueidentifier': 'uuid', 'varbinary': 'bytea', 'binary': 'bytea', 'rowversion': 'bytea',
         'timestamp': 'bytea', 'float': 'float8', 'real': 'float4', 'money': 'numeric(19,4)'}
STARTS = {'SELECT', 'INSERT', 'UPDATE', 'DELETE'}
# SqlConnection.GetSchema asks whether master..sysdatabases exists; here it does (sys.sysdatabases).
IF_OBJECT = re.compile(r"\s*IF OBJECT_ID\s*\('[^']*'\)\s*IS NULL\s+EXEC sp_executesql N'(?:[^']|'')*'.*?\sELSE\s+"
                       r"EXEC sp_executesql N'((?:[^']|'')*)'", re.I | re.S)
SERVERPROPERTY = {'engineedition': '3', 'productversion': "'13.0.4001.0'", 'edition': "'Standard Edition'"}


def tokenize(sql):
    toks = []
    for m in TOKEN.finditer(sql):
        kind = m.lastgroup
        if kind != 'ws':
            toks.append((kind, m.group()))
    return toks


def split_statements(toks):
    stmts, cur, depth = [], [], 0
    for kind, text in toks:
        up = text.upper()
        if text == ';' and depth == 0:
            if cur:
                stmts.append(cur)
            cur = []
            continue
        if (kind == 'word' and up in STARTS and depth == 0 and cur
                and cur[-1][1].upper() not in ('UNION', 'ALL', 'EXCEPT', 'INTERSECT')):
            stmts.append(cur)
            cur = []
        depth += (text == '(') - (text == ')')
        cur.append((kind, text))
    if cur:
        stmts.append(cur)
    return stmts


def matching(toks, i):
    """Index of the parenthesis closing the one at i."""
    depth = 0
    for j in range(i, len(toks)):
        depth += (toks[j][1] == '(') - (toks[j][1] == ')')
        if depth == 0:
            return j
    return len(toks) - 1


def rewrite(toks, names):
    """One statement's tokens, rewritten into PostgreSQL text."""
    toks = list(toks)
    out, limits, depth, i = [], {}, 0, 0
    while i < len(toks):
        kind, text = toks[i]
        up = text.upper() if kind == 'word' else None
        if up == 'SELECT':
            out.append('SELECT')
            j = i + 1
            if j < len(toks) and toks[j][1].upper() == 'DISTINCT':
                out.append('DISTINCT')
                j += 1
            if j < len(toks) and toks[j][1].upper() == 'TOP':
                if toks[j + 1][1] == '(':
                    end = matching(toks, j + 1)
                    limits[depth] = rewrite(toks[j + 2:end], names)
                    j = end + 1
                else:
                    limits[depth] = rewrite(toks[j + 1:j + 2], names)
                    j += 2
            i = j
            continue
        if text == '(':
            depth += 1
        elif text == ')':
            if depth in limits:
                out.append('LIMIT ' + limits.pop(depth))
            depth -= 1
        if up == 'INSERT' and (i + 1 >= len(toks) or toks[i + 1][1].upper() != 'INTO'):
            out.append('INSERT INTO')
        elif up == 'DELETE' and (i + 1 >= len(toks) or toks[i + 1][1].upper() != 'FROM'):
            out.append('DELETE FROM')
        elif up in ('CROSS', 'OUTER') and i + 1 < len(toks) and toks[i + 1][1].upper() == 'APPLY':
            out.append('CROSS JOIN LATERAL' if up == 'CROSS' else 'LEFT JOIN LATERAL')
            if up == 'OUTER':
                end = matching(toks, i + 2)
                alias = end + 2 if end + 1 < len(toks) and toks[end + 1][1].upper() == 'AS' else end + 1
                toks.insert(alias + 1, ('word', 'ON TRUE'))
            i += 2
            continue
        elif up == 'SERVERPROPERTY':
            end = matching(toks, i + 1)
            out.append(SERVERPROPERTY.get(toks[i + 2][1].strip("N'").lower(), 'NULL'))
            i = end + 1
            continue
        elif up and up.lower() in TYPES and out and out[-1].upper() == 'AS':
            out.append(TYPES[up.lower()])
            if i + 1 < len(toks) and toks[i + 1][1] == '(' and TYPES[up.lower()] in ('text', 'bytea', 'timestamp'):
                i = matching(toks, i + 1)
        elif kind == 'br':
            out.append('"' + text[1:-1].replace(']]', ']').replace('"', '""').replace('%', '%%') + '"')
        elif kind == 'str':
            out.append(text.lstrip('N').replace('%', '%%'))
        elif kind == 'var' and not text.startswith('@@'):
            names.add(text[1:])
            out.append('%%(%s)s' % text[1:])
        elif text == '%':
            out.append('%%')
        else:
            out.append(text)
        i += 1
    if 0 in limits:
        out.append('LIMIT ' + limits.pop(0))
    return ' '.join(out).replace(' . ', '.').replace('( ', '(').replace(' )', ')')


def translate(sql):
    """T-SQL batch -> list of (verb, PostgreSQL statement, parameter names)."""
    m = IF_OBJECT.match(sql)
    if m:
        sql = m.group(1).replace("''", "'")
    sql = re.sub(r'\bmaster\.(?:sys)?\.', 'sys.', sql, flags=re.I)
    result = []
    for st in split_statements(tokenize(sql)):
        verb = st[0][1].upper()
        words = [t[1].upper() for t in st]
        if verb == 'SELECT' and '@@ROWCOUNT' in words and result and result[-1][0] in ('INSERT', 'UPDATE'):
            # EF reads generated columns back with SELECT ... WHERE @@ROWCOUNT > 0: RETURNING does that.
            cols = st[1:words.index('FROM')]
            cols = [t for k, t in enumerate(cols) if not (k + 1 < len(cols) and cols[k + 1][1] == '.')
                    and t[1] != '.']
            names = set()
            prev = result[-1]
            result[-1] = (prev[0], prev[1] + ' RETURNING ' + rewrite(cols, names), prev[2])
            continue
        names = set()
        result.append((verb, rewrite(st, names), names))
    return result


# ---- the server ------------------------------------------------------------------------------

class SqlError(Exception):
    pass


class Session(socketserver.BaseRequestHandler):
    def setup(self):
        self.pg = None
        self.out = []
        self.tran = 0

    # packets
    def recv_message(self):
        data, ptype = b'', None
        while True:
            head = self.recv_exact(8)
            if head is None:
                return None, None
            ptype, status, length = head[0], head[1], struct.unpack('>H', head[2:4])[0]
            data += self.recv_exact(length - 8)
            if status & 1:
                return ptype, data

    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, ptype=PT_REPLY):
        data, self.out = b''.join(self.out), []
        pid = 1
        while True:
            chunk, data = data[:PACKET - 8], data[PACKET - 8:]
            last = not data
            self.request.sendall(struct.pack('>BBHHBB', ptype, 1 if last else 0, len(chunk) + 8, 0, pid & 0xFF, 0) + chunk)
            pid += 1
            if last:
                return

    # tokens
    def done(self, token, status, cmd=0, count=0):
        self.out.append(struct.pack('<BHHQ', token, status, cmd, count))

    def error(self, msg, number=50000, cls=16):
        body = struct.pack('<iBB', number, 1, cls) + usvarchar(msg[:4000]) + bvarchar('SELVARO') + bvarchar('') + struct.pack('<i', 1)
        self.out.append(struct.pack('<BH', TK_ERROR, len(body)) + body)

    def envchange(self, kind, new, old):
        body = bytes([kind]) + new + old
        self.out.append(struct.pack('<BH', TK_ENVCHANGE, len(body)) + body)

    def resultset(self, cur, rows):
        cols = []
        for n, d in enumerate(cur.description):
            cols.append(column_info(d.type_code, [r[n] for r in rows], d, self.tinyint_oid))
        meta = struct.pack('<BH', TK_COLMETADATA, len(cols))
        for d, info in zip(cur.description, cols):
            meta += struct.pack('<IH', 0, 0x0001) + write_typeinfo(info) + bvarchar(d.name)
        self.out.append(meta)
        for r in rows:
            self.out.append(bytes([TK_ROW]) + b''.join(write_value(info, v) for info, v in zip(cols, r)))

    # requests
    def handle(self):
        while True:
            ptype, data = self.recv_message()
            if ptype is None:
                break
            try:
                if ptype == PT_PRELOGIN:
                    self.prelogin()
                elif ptype == PT_LOGIN7:
                    if not self.login(data):
                        break
                elif ptype == PT_BATCH:
                    r = Reader(data)
                    r.take(r.u32() - 4)
                    self.batch(r.take(len(data)).decode('utf-16-le'))
                elif ptype == PT_RPC:
                    self.rpc(data)
                elif ptype == PT_TM:
                    self.transaction(data)
                elif ptype == PT_ATTENTION:
                    self.done(TK_DONE, DONE_ATTN)
            except OSError:
                break
            except Exception as e:  # a request this stand-in can't read still gets an answer
                self.out = []
                self.error('%s: %s' % (type(e).__name__, e))
                self.done(TK_DONE, DONE_ERROR)
            try:
                self.send()
            except OSError:
                break
        if self.pg is not None:
            self.pg.close()

    def prelogin(self):
        opts = [(0, b'\x0d\x00\x0f\xa1\x00\x00'), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        off = 5 * len(opts) + 1
        head, body = b'', b''
        for tok, val in opts:
            head += struct.pack('>BHH', tok, off + len(body), len(val))
            body += val
        self.out.append(head + b'\xff' + body)

    def login(self, data):
        def field(pos):
            off, n = struct.unpack('<HH', data[pos:pos + 4])
            return data[off:off + n * 2]
        user = field(40).decode('utf-16-le')
        pw = bytes(((b ^ 0xA5) << 4 & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        db = field(68).decode('utf-16-le') or self.server.default_db
        try:
            self.pg = psycopg2.connect(host='127.0.0.1', port=self.server.pg_port, user=user, password=pw,
                                       dbname=db, application_name='tds-standin')
            self.pg.autocommit = True
            cur = self.pg.cursor()
            cur.execute("SELECT to_regtype('tinyint')::oid")
            self.tinyint_oid = cur.fetchone()[0]
        except psycopg2.Error:
            self.error("Login failed for user '%s'." % user, 18456, 14)
            self.done(TK_DONE, DONE_ERROR)
            self.send()
            return False
        self.envchange(1, bvarchar(db), bvarchar('master'))
        self.envchange(7, bytes([5]) + COLLATION, b'\x00')
        self.envchange(4, bvarchar(str(PACKET)), bvarchar(str(PACKET)))
        ack = b'\x01' + b'\x74\x00\x00\x04' + bvarchar('Microsoft SQL Server') + b'\x0d\x00\x0f\xa1'
        self.out.append(struct.pack('<BH', TK_LOGINACK, len(ack)) + ack)
        self.done(TK_DONE, 0)
        return True

    def transaction(self, data):
        r = Reader(data)
        r.take(r.u32() - 4)
        req = r.u16()
        if req == 5:  # begin
            self.pg.autocommit = False
            self.tran += 1
            self.envchange(8, b'\x08' + struct.pack('<Q', self.tran), b'\x00')
        elif req in (7, 8):  # commit, rollback
            try:
                self.pg.commit() if req == 7 else self.pg.rollback()
            except psycopg2.Error as e:
                self.error(e.pgerror or str(e))
            self.pg.autocommit = True
            self.envchange(9 if req == 7 else 10, b'\x00', b'\x08' + struct.pack('<Q', self.tran))
        self.done(TK_DONE, 0)

    def run(self, statements, params, token, last_more=False):
        """Runs translated statements; returns False after an error."""
        cur = self.pg.cursor()
        try:
            for n, (verb, sql, names) in enumerate(statements):
                cur.execute(sql, {k: params.get(k) for k in names})
                more = DONE_MORE if n + 1 < len(statements) or last_more else 0
                if cur.description is not None:
                    rows = cur.fetchall()
                    self.resultset(cur, rows)
                    self.done(token, DONE_COUNT | more, CMD.get(verb, 0xC1), len(rows))
                else:
                    self.done(token, DONE_COUNT | more, CMD.get(verb, 0), max(cur.rowcount, 0))
            return True
        except psycopg2.Error as e:
            print('error: %s\n in: %s' % (e, statements), file=sys.stderr, flush=True)
            self.error((e.pgerror or str(e)).strip())
            self.done(token, DONE_ERROR | (DONE_MORE if last_more else 0))
            return False
        finally:
            cur.close()

    def batch(self, sql):
        self.run(translate(sql), {}, TK_DONE)

    def rpc(self, data):
        r = Reader(data)
        r.take(r.u32() - 4)
        n = r.u16()
        name = {10: 'sp_executesql'}.get(r.u16()) if n == 0xFFFF else r.take(n * 2).decode('utf-16-le')
        r.u16()
        params = []
        while r.more():
            pname = r.bvarchar()
            status = r.u8()
            info = read_typeinfo(r)
            params.append({'name': pname.lstrip('@'), 'out': status & 1, 'default': status & 2,
                           'info': info, 'value': read_value(r, info)})
        if name is None or name.lower() == 'sp_executesql':
            sql = params[0]['value']
            values = {p['name']: p['value'] for p in params[2:]}
            ok = self.run(translate(sql), values, TK_DONEINPROC, last_more=True)
            self.out.append(struct.pack('<Bi', TK_RETURNSTATUS, 0 if ok else 1))
            self.done(TK_DONEPROC, 0 if ok else DONE_ERROR)
            return
        try:
            outputs = self.call(name, params)
        except (psycopg2.Error, SqlError) as e:
            self.error((getattr(e, 'pgerror', None) or str(e)).strip())
            self.done(TK_DONEPROC, DONE_ERROR)
            return
        self.out.append(struct.pack('<Bi', TK_RETURNSTATUS, 0))
        for k, p in enumerate(params):
            if p['out']:
                val = outputs.get(p['name'].lower())
                self.out.append(bytes([TK_RETURNVALUE]) + struct.pack('<H', k) + bvarchar('@' + p['name']) + b'\x01'
                                + struct.pack('<IH', 0, 0x0001) + write_typeinfo(p['info']) + write_value(p['info'], val))
        self.done(TK_DONEPROC, 0)

    def call(self, name, params):
        """Calls the PostgreSQL function of a procedure; sends its result sets, returns its OUT values."""
        parts = [p.strip('[]"') for p in name.split('.')]
        cur = self.pg.cursor()
        cur.execute("""SELECT p.proargnames, p.proargmodes, p.proretset, p.prorettype::regtype::text,
                         array(SELECT format_type(t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) t),
                         p.oid::regproc::text
                       FROM pg_proc p JOIN pg_namespace s ON s.oid = p.pronamespace
                       WHERE p.proname = %s AND (%s IS NULL OR s.nspname = %s) ORDER BY s.nspname = 'dbo' DESC LIMIT 1""",
                    (parts[-1], parts[-2] if len(parts) > 1 else None, parts[-2] if len(parts) > 1 else None))
        found = cur.fetchone()
        if found is None:
            raise SqlError("Could not find stored procedure '%s'." % name)
        argnames, modes, retset, rettype, types, fname = found
        argnames, modes = argnames or [], modes or ['i'] * len(types)
        given = {p['name'].lower(): p for p in params}
        args, values = [], {}
        for k, (an, mode, typ) in enumerate(zip(argnames, modes, types)):
            p = given.get(an.lower())
            if mode in ('i', 'b') and p is not None and not (p['default'] and p['value'] is None):
                args.append('"%s" => %%(a%d)s::%s' % (an, k, typ))
                values['a%d' % k] = p['value']
        call = 'SELECT * FROM %s(%s)' % (fname, ', '.join(args))
        outputs = {}
        own_tran = self.pg.autocommit and rettype == 'refcursor'
        if own_tran:
            cur.execute('BEGIN')
        try:
            cur.execute(call, values)
            if rettype == 'refcursor':
                for (portal,) in cur.fetchall():
                    cur.execute('FETCH ALL FROM "%s"' % portal.replace('"', '""'))
                    rows = cur.fetchall()
                    self.resultset(cur, rows)
                    self.done(TK_DONEINPROC, DONE_COUNT | DONE_MORE, 0xC1, len(rows))
            elif retset:
                rows = cur.fetchall()
                self.resultset(cur, rows)
                self.done(TK_DONEINPROC, DONE_COUNT | DONE_MORE, 0xC1, len(rows))
            elif rettype != 'void':
                row = cur.fetchone()
                if row is not None:
                    outputs = {d.name.lower(): v for d, v in zip(cur.description, row)}
            if own_tran:
                cur.execute('COMMIT')
        except Exception:
            if own_tran:
                cur.execute('ROLLBACK')
            raise
        finally:
            cur.close()
        return outputs


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument('--port', type=int, default=14330)
    ap.add_argument('--pg-port', type=int, default=55432)
    ap.add_argument('--default-db', default='SELVARO')
    a = ap.parse_args()
    srv = Server(('127.0.0.1', a.port), Session)
    srv.pg_port, srv.default_db = a.pg_port, a.default_db
    srv.serve_forever()


if __name__ == '__main__':
    sys.exit(main())
