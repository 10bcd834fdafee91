#!/usr/bin/env python3
"""Stand-in for the power supply unit on the other end of the serial line; not part of the program.

It opens a pseudo-terminal, prints the path of its serial side on the first line and then plays
the unit's side of the update until it is killed: its application, which takes CR-ended commands;
the bootloader and the monitor, each driven by one-key menu commands; and S-record loads, whose
records it checks and stores. It prints a line for each refused record, load, checksum and
programming."""
import os
import tty

XON = b"\x11"
ACCEPTED = b"\x11."
REFUSED = b"\x11?"
ADDRESS_LENGTHS = {"0": 2, "1": 2, "2": 3, "3": 4, "5": 2, "6": 3, "7": 4, "8": 3, "9": 2}


def menu(title):
	return "".join("%s menu line %d\r\n" % (title, n) for n in range(10)).encode()


def parse_record(line):
	"""Returns the record's type and its (address, data), or None when its length or checksum is wrong."""
	try:
		kind = line[1]
		raw = bytes.fromhex(line[2:])
		address_length = ADDRESS_LENGTHS[kind]
	except (IndexError, KeyError, ValueError):
		return None
	if line[0] != "S" or len(raw) < address_length + 2 or raw[0] != len(raw) - 1 or (sum(raw) & 0xFF) != 0xFF:
		return None
	return kind, int.from_bytes(raw[1:1 + address_length], "big"), raw[1 + address_length:-1]


def checksum(image):
	return sum(image.values()) & 0xFFFF


class Unit:
	def __init__(self, port):
		self.port = port
		self.mode = "application"
		self.text = ""
		self.load = None
		self.loaded = {}
		self.flash = {}

	def send(self, data):
		os.write(self.port, data)

	def receive(self, byte):
		if self.load is not None:
			self.receive_record(byte)
		elif self.mode == "application":
			self.receive_command(byte)
		elif byte == "l":
			self.send(b"Send S-records" + XON)
			self.load = {"image": "monitor" if self.mode == "bootloader" else "application", "data": {}, "stored": 0, "refused": 0}
		elif byte == "g" and self.mode == "bootloader":
			self.mode = "monitor"
			self.send(menu("Monitor"))
		elif self.mode == "monitor":
			self.receive_monitor_key(byte)

	def receive_command(self, byte):
		if byte != "\r":
			self.text += byte
			return
		if self.text == "SYSTEM:DEBUG:JUMP":
			self.mode = "bootloader"
			self.send(menu("Bootloader"))
		self.text = ""

	def receive_monitor_key(self, byte):
		if byte == " ":
			self.send(menu("Monitor") + b">" + XON)
		elif byte == "c":
			self.send(("Loaded application checksum %04X over %d bytes " % (checksum(self.loaded), len(self.loaded))).encode())
			report("checksum sent: %04X" % checksum(self.loaded))
		elif byte == "2":
			self.flash = dict(self.loaded)
			self.send(b"Flash programmed" + XON)
			report("programmed: %d bytes, checksum %04X" % (len(self.flash), checksum(self.flash)))
		elif byte == "g":
			self.mode = "application"

	def receive_record(self, byte):
		if byte != "\r":
			self.text += byte
			return
		line, self.text = self.text.strip(), ""
		if not line:
			return
		record = parse_record(line)
		if record is None:
			self.load["refused"] += 1
			self.send(REFUSED)
			report("refused: %s" % line)
			return
		kind, address, data = record
		if kind in "789":
			self.end_load()
			return
		self.load["stored"] += 1
		if kind in "123":
			for offset, value in enumerate(data):
				self.load["data"][address + offset] = value
		self.send(ACCEPTED)

	def end_load(self):
		load, self.load = self.load, None
		self.loaded = load["data"]
		replies = 3 if self.mode == "bootloader" else 2
		self.send(b"".join(b"Load complete %d" % n + XON for n in range(replies)))
		report("load %s: %d records stored, %d refused" % (load["image"], load["stored"], load["refused"]))


def report(text):
	print(text, flush=True)


def main():
	port, serial_side = os.openpty()
	tty.setraw(serial_side)
	report(os.ttyname(serial_side))
	unit = Unit(port)
	while True:
		for byte in os.read(port, 1024).decode("ascii", "replace"):
			unit.receive(byte)


if __name__ == "__main__":
	main()
