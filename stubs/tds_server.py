#!/usr/bin/env python3
"""Stand-in for SQL Server, for runs and tests on this machine: a small TDS server on 127.0.0.1.

It answers what the service sends through Mono's System.Data.SqlClient: CREATE DATABASE and the
sys.databases lookup, the schema batch after USE (acknowledged and logged), INSERT INTO statements
(each one row, kept as JSON lines in <data>/<database>/<table>.jsonl), and the purge procedures
(created once, then run: they delete the rows whose _When lies more than @CleanDays days back).
Anything else is answered with 0 rows and written, with its parameters, to <data>/statements.log.

    python3 tds_server.py --port 14330 --data sqldata
"""
import argparse
import datetime
import json
import os
import re
import socketserver
import struct
import threading

LOCK = threading.Lock()
COLLATION = b'\x09\x04\xd0\x00\x34'


def packets(payload, size=4088):
    """The reply, as type 0x04 packets; the last one carries the end-of-message bit."""
    out = b''
    chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
    for n, chunk in enumerate(chunks):
        status = 0x01 if n == len(chunks) - 1 else 0x00
        out += struct.pack('>BBHHBB', 0x04, status, len(chunk) + 8, 0, n + 1, 0) + chunk
    return out


def done(count=None, more=False, error=False, token=0xFD):
    status = (0x10 if count is not None else 0) | (0x01 if more else 0) | (0x02 if error else 0)
    return struct.pack('<BHHQ', token, status, 0xC1 if count is None else 0, count or 0)


def error(number, message, state=1, severity=16):
    text = message.encode('utf-16-le')
    server = 'tds-stand-in'.encode('utf-16-le')
    body = struct.pack('<iBB', number, state, severity) + struct.pack('<H', len(message)) + text
    body += struct.pack('<B', len(server) // 2) + server + b'\x00' + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


def scalar(value, name='database_id'):
    encoded = name.encode('utf-16-le')
    meta = struct.pack('<BHIH', 0x81, 1, 0, 1) + b'\x26\x04' + struct.pack('<B', len(name)) + encoded
    return meta + b'\xd1\x04' + struct.pack('<i', value)


def strip_comments(sql):
    """Drops -- comments that stand outside string literals."""
    out, i, quoted = [], 0, False
    while i < len(sql):
        c = sql[i]
        if c == "'":
            quoted = not quoted
        elif not quoted and sql.startswith('--', i):
            end = sql.find('\n', i)
            i = len(sql) if end < 0 else end
            continue
        out.append(c)
        i += 1
    return ''.join(out)


def split_values(text, params):
    """The values of one VALUES (...) list: @names, N'' literals, numbers and NULL."""
    values, i = [], 0
    while i < len(text):
        c = text[i]
        if c in ' \t\r\n,':
            i += 1
        elif c == 'N' and text[i + 1:i + 2] == "'" or c == "'":
            i += 2 if c == 'N' else 1
            literal = []
            while True:
                if text[i] == "'" and text[i + 1:i + 2] == "'":
                    literal.append("'")
                    i += 2
                elif text[i] == "'":
                    i += 1
                    break
                else:
                    literal.append(text[i])
                    i += 1
            values.append(''.join(literal))
        else:
            m = re.match(r'[^,\s)]+', text[i:])
            word = m.group(0)
            i += len(word)
            if word.startswith('@'):
                values.append(params.get(word.lower()))
            elif word.upper() == 'NULL':
                values.append(None)
            else:
                values.append(int(word) if re.fullmatch(r'-?\d+', word) else word)
    return values


def find_inserts(sql, params):
    """(table, {column: value}) for each INSERT INTO ... VALUES (...) in the batch."""
    rows = []
    for m in re.finditer(r'INSERT\s+INTO\s+\[?(?:dbo\]?\.\[?)?(\w+)\]?\s*\(([^)]*)\)\s*VALUES\s*\(', sql, re.I):
        columns = [c.strip().strip('[]') for c in m.group(2).split(',')]
        depth, i, start, quoted = 1, m.end(), m.end(), False
        while depth:
            if sql[i] == "'":
                quoted = not quoted
            elif not quoted:
                depth += {'(': 1, ')': -1}.get(sql[i], 0)
            i += 1
        rows.append((m.group(1), dict(zip(columns, split_values(sql[start:i - 1], params)))))
    return rows


def parse_when(value):
    for layout in ('%Y-%m-%d %H:%M:%S', '%Y-%m-%dT%H:%M:%S', '%m/%d/%Y %H:%M:%S'):
        try:
            return datetime.datetime.strptime(str(value), layout)
        except ValueError:
            pass
    return None


class Store:
    def __init__(self, folder):
        self.folder = folder
        os.makedirs(folder, exist_ok=True)

    def databases(self):
        return sorted(d for d in os.listdir(self.folder) if os.path.isdir(os.path.join(self.folder, d)))

    def path(self, database, name):
        return os.path.join(self.folder, database, name)

    def log(self, database, sql, params):
        with open(os.path.join(self.folder, 'statements.log'), 'a', encoding='utf-8') as log:
            log.write(json.dumps({'database': database, 'sql': sql, 'parameters': params}) + '\n')

    def insert(self, database, table, row):
        with open(self.path(database, table + '.jsonl'), 'a', encoding='utf-8') as rows:
            rows.write(json.dumps(row) + '\n')

    def procedures(self, database):
        path = self.path(database, 'procedures.json')
        return json.load(open(path)) if os.path.exists(path) else {}

    def purge(self, database, table, days):
        path = self.path(database, table + '.jsonl')
        if not os.path.exists(path):
            return 0
        today = datetime.date.today()
        kept, removed = [], 0
        for line in open(path, encoding='utf-8'):
            when = parse_when(json.loads(line).get('_When'))
            if when is not None and (today - when.date()).days > days:
                removed += 1
            else:
                kept.append(line)
        with open(path, 'w', encoding='utf-8') as rows:
            rows.writelines(kept)
        return removed


class Session(socketserver.BaseRequestHandler):
    def read_message(self):
        data, kind = b'', None
        while True:
            header = self.receive(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            data += self.receive(length - 8)
            if status & 0x01:
                return kind, data

    def receive(self, size):
        data = b''
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                return None
            data += part
        return data

    def handle(self):
        self.store, self.database = self.server.store, 'master'
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                table = b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff'
                reply = table + b'\x0f\x00\x07\xd0\x00\x00' + b'\x02'
            elif kind == 0x10:
                reply = self.login(data)
            elif kind == 0x01:
                reply = self.execute(data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le'), {})
            elif kind == 0x03:
                reply = self.rpc(data[struct.unpack('<I', data[:4])[0]:])
            elif kind == 0x06:
                reply = struct.pack('<BHHQ', 0xFD, 0x20, 0, 0)
            else:
                reply = error(102, 'Unsupported request') + done(error=True)
            self.request.sendall(packets(reply))

    def login(self, data):
        def field(n):
            offset, length = struct.unpack('<HH', data[36 + 4 * n:40 + 4 * n])
            return data[offset:offset + 2 * length].decode('utf-16-le')
        database = field(8) or 'master'
        with LOCK:
            known = database == 'master' or database in self.store.databases()
        if not known:
            return error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database) + done(error=True)
        self.database = database
        name = 'Microsoft SQL Server'.encode('utf-16-le')
        body = b'\x01\x74\x00\x00\x04' + struct.pack('<B', len(name) // 2) + name + b'\x0f\x00\x07\xd0'
        ack = struct.pack('<BH', 0xAD, len(body)) + body
        return ack + b'\xe3\x08\x00\x07\x05' + COLLATION + b'\x00' + done()

    def rpc(self, data):
        i = 4 + 2  # procedure id 10 (sp_executesql), then the option flags
        params, unnamed = {}, []
        while i < len(data):
            name_length = data[i]
            name = data[i + 1:i + 1 + 2 * name_length].decode('utf-16-le')
            i += 1 + 2 * name_length + 1
            kind = data[i]
            if kind == 0xE7:
                max_length = struct.unpack('<H', data[i + 1:i + 3])[0]
                i += 3 + 5
                if max_length == 0xFFFF:
                    total = struct.unpack('<Q', data[i:i + 8])[0]
                    i += 8
                    value = None if total == 0xFFFFFFFFFFFFFFFF else b''
                    while value is not None:
                        chunk = struct.unpack('<I', data[i:i + 4])[0]
                        i += 4
                        if chunk == 0:
                            break
                        value += data[i:i + chunk]
                        i += chunk
                else:
                    length = struct.unpack('<H', data[i:i + 2])[0]
                    value = None if length == 0xFFFF else data[i + 2:i + 2 + length]
                    i += 2 + (0 if length == 0xFFFF else length)
                value = None if value is None else value.decode('utf-16-le')
            elif kind == 0x63:
                i += 1 + 4 + 5
                length = struct.unpack('<i', data[i:i + 4])[0]
                value = None if length < 0 else data[i + 4:i + 4 + length].decode('utf-16-le')
                i += 4 + max(length, 0)
            elif kind == 0x26:
                size = data[i + 2]
                value = None if size == 0 else int.from_bytes(data[i + 3:i + 3 + size], 'little', signed=True)
                i += 3 + size
            elif kind == 0x6F:
                # datetime: days since 1900-01-01, then 1/300 s since midnight, kept as text
                size = data[i + 2]
                days, ticks = struct.unpack('<iI', data[i + 3:i + 11]) if size == 8 else (0, 0)
                value = None if size == 0 else (datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))).strftime('%Y-%m-%d %H:%M:%S')
                i += 3 + size
            else:
                return error(8016, 'Unsupported parameter type 0x%02x' % kind) + done(error=True)
            if name:
                params[name.lower()] = value
            else:
                unnamed.append(value)
        return self.execute(unnamed[0], params)

    def execute(self, sql, params):
        text = strip_comments(sql)
        with LOCK:
            m = re.match(r'\s*USE\s+\[((?:[^\]]|\]\])+)\]\s*;?', text, re.I)
            if m:
                database = m.group(1).replace(']]', ']')
                if database not in self.store.databases() and database != 'master':
                    return error(911, "Database '%s' does not exist." % database) + done(error=True)
                self.database, text = database, text[m.end():]
            m = re.match(r'\s*CREATE\s+DATABASE\s+\[((?:[^\]]|\]\])+)\]', text, re.I)
            if m:
                database = m.group(1).replace(']]', ']')
                if database in self.store.databases() or database == 'master':
                    return error(1801, "Database '%s' already exists." % database) + done(error=True)
                os.makedirs(self.store.path(database, ''))
                return done(count=None)
            if re.match(r'\s*SELECT\s+database_id\s+FROM\s+sys\.databases', text, re.I):
                names = self.store.databases()
                wanted = params.get('@databasename')
                return (scalar(names.index(wanted) + 5) if wanted in names else b'') + done(count=1 if wanted in names else 0)
            inserts = find_inserts(text, params)
            if inserts:
                reply = b''
                for table, row in inserts:
                    self.store.insert(self.database, table, row)
                    reply += done(count=1, more=True)
                return reply + done()
            created = re.search(r'CREATE\s+PROCEDURE\s*(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*\(\s*@CleanDays\s+INT\s*\)\s*AS\s+BEGIN\s+DELETE\s+FROM\s+(\w+)\s+WHERE\s+DATEDIFF\s*\(\s*DAY\s*,\s*_When\s*,\s*GETDATE\(\)\s*\)\s*>\s*@CleanDays', text, re.I)
            run = re.search(r'EXEC\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s+@CleanDays\s*=\s*(\d+)', text, re.I)
            if created or run:
                procedures = self.store.procedures(self.database)
                if created and created.group(1).lower() not in procedures:
                    procedures[created.group(1).lower()] = created.group(2)
                    json.dump(procedures, open(self.store.path(self.database, 'procedures.json'), 'w'))
                if run:
                    table = procedures.get(run.group(1).lower())
                    if table is None:
                        return error(2812, "Could not find stored procedure '%s'." % run.group(1)) + done(error=True)
                    return done(count=self.store.purge(self.database, table, int(run.group(2))), more=True) + done()
                return done()
            self.store.log(self.database, sql, params)
            return done(count=0)


def main():
    parser = argparse.ArgumentParser(description='SQL Server stand-in (TDS)')
    parser.add_argument('--port', type=int, default=14330)
    parser.add_argument('--data', default='sqldata')
    args = parser.parse_args()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Session)
    server.daemon_threads = True
    server.store = Store(os.path.abspath(args.data))
    print('listening on 127.0.0.1,%d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
