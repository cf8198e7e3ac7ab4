# A stand-in for SQL Server so that umnbase can run here, not a server: just enough TDS
# on 127.0.0.1 for System.Data.SqlClient; each batch runs in SQLite, a file per database
# in FOLDER, and every column comes back as nvarchar text.
# Usage: python3 stubs/sqlserver.py PORT FOLDER (port 0 takes a free one; prints the port first)
import os, re, socketserver, sqlite3, struct, sys

def bvarchar(s):
	return bytes([len(s)]) + s.encode('utf-16le')

def token(kind, body):
	return bytes([kind]) + struct.pack('<H', len(body)) + body

def done(status, count=0):
	return b'\xfd' + struct.pack('<HHQ', status, 0, count)

class Handler(socketserver.StreamRequestHandler):
	def handle(self):
		self.db, self.name = None, ''
		while True:
			kind, message = self.receive()
			if kind is None:
				return
			if kind == 0x12:
				self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes(6) + b'\x02')
			elif kind == 0x10:
				offset, length = struct.unpack_from('<HH', message, 68)
				ack = token(0xad, b'\x01\x74\x00\x00\x04' + bvarchar('sqlserver.py') + bytes(4))
				self.send(ack + self.use(message[offset:offset + 2 * length].decode('utf-16le') or 'master') + done(0))
			elif kind == 0x01:
				self.send(self.batch(message[struct.unpack_from('<I', message)[0]:].decode('utf-16le')))
			elif kind == 0x06:
				self.send(done(0x20))

	def receive(self):
		kind, message, status = None, b'', 0
		while not status & 1:
			header = self.rfile.read(8)
			if len(header) < 8:
				return None, None
			kind, status, length = struct.unpack_from('>BBH', header)
			message += self.rfile.read(length - 8)
		return kind, message

	def send(self, data):
		for number, start in enumerate(range(0, len(data), 4088)):
			part = data[start:start + 4088]
			last = 1 if start + 4088 >= len(data) else 0
			self.wfile.write(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, (number + 1) & 0xff, 0) + part)

	def use(self, name):
		self.db = sqlite3.connect(os.path.join(sys.argv[2], name + '.db'), isolation_level=None)
		old, self.name = self.name, name
		return token(0xe3, b'\x01' + bvarchar(name) + bvarchar(old))

	def batch(self, sql):
		use = re.match(r'\s*use\s+\[?([^\]\s;]+)', sql, re.I)
		if use:
			return self.use(use.group(1)) + done(0)
		try:
			try:
				cursor = self.db.execute(sql)
			except sqlite3.ProgrammingError:
				cursor = self.db.executescript(sql)
			if not cursor.description:
				return done(0x10, max(cursor.rowcount, 0))
			rows = cursor.fetchall()
		except sqlite3.Error as error:
			text = str(error)
			body = struct.pack('<IBBH', 50000, 1, 16, len(text)) + text.encode('utf-16le') + bvarchar('sqlserver.py') + bvarchar('') + struct.pack('<I', 1)
			return token(0xaa, body) + done(0x02)
		data = b'\x81' + struct.pack('<H', len(cursor.description))
		for column in cursor.description:
			data += struct.pack('<IHBH', 0, 1, 0xe7, 8000) + b'\x09\x04\xd0\x00\x34' + bvarchar(column[0])
		for row in rows:
			data += b'\xd1'
			for value in row:
				text = str(value).encode('utf-16le')
				data += b'\xff\xff' if value is None else struct.pack('<H', len(text)) + text
		return data + done(0x10, len(rows))

server = socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
