/*
 * Wraps one SerialPort fixed at 19200 baud, 8 data bits, no parity and one stop bit, with
 * five-second read and write timeouts. Open, Write and Read turn port failures into plain
 * Exceptions whose messages name the port or the operation. ReadByte, ReadUntil and
 * ReadTillNewline let port exceptions such as timeouts pass through unchanged. A pipe must be
 * opened before use and closed by its owner.
 */
using System;
using System.IO.Ports;

namespace MelveRen
{
	public class SGPipe
	{
		const int baudRate = 19200;
		const Parity parity = Parity.None;
		const int dataBits = 8;
		const StopBits stopBits = StopBits.One;
		const int defaultTimeout = 5000; // 5 seconds
		const int bufferLength = 256;

		public SGPipe(string name)
		{
			port = new SerialPort(name, baudRate, parity, dataBits, stopBits);
			port.WriteTimeout = defaultTimeout;
			port.ReadTimeout = defaultTimeout;

			this.name = name;
		}

		/// <summary>
		/// Each failure kind gets its own message with the original as inner exception, except the
		/// final catch, which drops it.
		/// </summary>
		public void Open()
		{
			try
			{
				port.Open();
			}
			catch (UnauthorizedAccessException e)
			{
				throw new Exception(String.Format("Insufficient priveledges to open up {0}", name), e);
			}
			catch (System.IO.IOException e)
			{
				throw new Exception(String.Format("IO exception while openeing {0}", name), e);
			}
			catch (InvalidOperationException e)
			{
				throw new Exception(String.Format("The serial port, {0}, is already open", name), e);
			}
			catch
			{
				throw new Exception(String.Format("Unknown Error while attempting to open serial port, {0}", name));
			}
		}
		
		public void Close()
		{
			port.Close();
		}
		
		/// <summary>
		/// Timeouts and other errors both become plain Exceptions. FlashUpdater's retry loops catch
		/// any exception as a failed attempt.
		/// </summary>
		public void Write(string message)
		{
			try
			{
				port.Write(message);
			}
			catch (System.TimeoutException e)
			{
				throw new Exception("Timed out while writing", e);
			}
			catch
			{
				throw new Exception(String.Format("Unknown error while writing to {0}", name));
			}
		}
		
		public int Read(ref byte[] buffer, int offset, int count)
		{
			try
			{
				return port.Read(buffer, offset, count);
			}
			catch (System.TimeoutException e)
			{
				throw new Exception("Timed out while reading", e);
			}
			catch (Exception e)
			{
				throw new Exception("Unknown error while attempting to read the serial port", e);
			}
		}

		/// <summary>
		/// No wrapping here: a silent unit throws TimeoutException after the read timeout.
		/// </summary>
		public byte ReadByte()
		{
			return (byte)port.ReadByte();
		}

		/// <summary>
		/// Reads one byte at a time into buffer from offset until findMe arrives or the buffer
		/// fills. It returns the count including the terminator, so with offset 0 and bytes 'A',
		/// 'B', findMe it returns 3. A buffer already full at offset reads nothing and returns 0.
		/// </summary>
		public int ReadUntil(ref byte[] buffer, int offset, int bufferSize, byte findMe)
		{
			int read_bytes = offset;
			byte read;

			if (read_bytes >= bufferSize)
				return 0;

			do
			{
				read = (byte)port.ReadByte();
				buffer[read_bytes++] = read;
			} while (read != findMe && read_bytes < bufferSize);
			
			return read_bytes - offset;
		}

		/// <summary>
		/// Searches for each terminator in turn, starting where the previous search stopped, and
		/// returns the total. For {0x0D, 0x0A} and input 'A', 0x0D, 0x0A it returns 3.
		/// </summary>
		public int ReadUntil(ref byte[] buffer, byte[] findMe)
		{
			int read = 0;
			int bufferSize = buffer.Length;

			foreach (byte findByte in findMe)
			{
				read += ReadUntil(ref buffer, read, bufferSize, findByte);
			}

			return read;
		}

		/// <summary>
		/// The delimiter is set on every call, and the line read is discarded.
		/// </summary>
		public void ReadTillNewline()
		{
			port.NewLine = "\r\n";
			port.ReadLine();
		}

		private SerialPort port { get; set; }
		private string name { get; set; }
	}
}
