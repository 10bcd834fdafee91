/*
 * Drives a firmware update over one serial port. A monitor image from embedded resources is sent
 * first, then the chosen S-record file. Each is sent line by line with a short acknowledgement per
 * line, followed by a separately retried termination record. Scripted menu commands and reads
 * bracket each stage, so the calls must run in the order PerformUpdate uses. Line counts and
 * progress go into the shared UpdateInfo, whose two progress pairs drive the UI.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Properties = MelveRen.Properties;

namespace MelveRen
{
	/// <summary>
	/// Selects which progress pair TransmitSRecFile updates and how many replies the termination
	/// step waits for.
	/// </summary>
	enum FlashSector
	{
		Monitor = 0,
		Application = 1
	}

	class FlashUpdater
	{
		private UpdateInfo updateInfo { get; set; }
		/// <summary>
		/// Caps every ReadUntil, so a reply longer than 256 bytes without its terminator ends the
		/// read early.
		/// </summary>
		const int bufferLength = 256;
		const byte xon = 0x11;
		const byte successCharacter = 0x2e;
		/// <summary>
		/// Any file line containing this record is skipped while streaming, and the record is sent
		/// once at the end by ProcessTerminationRecord with its own retries.
		/// </summary>
		const string srecExitCommand = "S70500101400D6";

		public FlashUpdater(UpdateInfo updateInfo)
		{
			this.updateInfo = updateInfo;
		}

		/// <summary>
		/// The caller owns the opened pipe and must Close it, as PerformUpdate does in its finally
		/// block.
		/// </summary>
		public SGPipe GetSerialPortConnection()
		{
			SGPipe pipe = new SGPipe(updateInfo.comPort);
			pipe.Open();
			return pipe;
		}

		/// <summary>
		/// Progress is reset first so both bars restart on a repeated run. Monitor and then
		/// application go over the same open port, and the 5 second pause lets the unit finish
		/// before the port closes. The port closes on an error too.
		/// </summary>
		public void PerformUpdate()
		{
			FileInfo info = new FileInfo(updateInfo.updateFile);
			updateInfo.bootLoaderProgressValue = 0.0;
			updateInfo.mainApplicationProgressValue = 0.0;

			if (info.Exists)
			{
				SGPipe pipe = GetSerialPortConnection();
				try
				{
					UpdateMonitor(pipe);
					UpdateApplication(pipe, info);
					Thread.Sleep(TimeSpan.FromSeconds(5));
				}
				finally
				{
					pipe.Close();
				}
			}
			else
			{
				System.Windows.MessageBox.Show(string.Format("Update File, {0}, does not exist.", updateInfo.updateFile), "File Not Found", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Expects the pipe as UpdateMonitor leaves it. Every command is followed by a read that
		/// consumes the unit's reply, so later reads do not pick up stale bytes.
		/// </summary>
		public void UpdateApplication(SGPipe pipe, FileInfo info)
		{
			byte[] buffer = new byte[bufferLength];

			pipe.Write("g");
			ReadMenu(pipe);
			pipe.Write("l");
			pipe.ReadUntil(ref buffer, 0, buffer.Length, xon);

			using (StreamReader reader = info.OpenText())
				TransmitSRecFile(pipe, reader, FlashSector.Application);

			pipe.Write(" ");
			ReadMenu(pipe);
			pipe.ReadUntil(ref buffer, 0, buffer.Length, xon);
			pipe.Write("c");
			ReadChecksumReply(pipe, buffer);
			pipe.Write("2");
			// A read started at once would throw if the unit sent no byte within the port's
			// five-second read timeout. Waiting first lets the reply collect in the input buffer.
			Thread.Sleep(TimeSpan.FromSeconds(30.0));
			pipe.ReadUntil(ref buffer, 0, buffer.Length, xon);
			pipe.Write("g\r");
		}

		/// <summary>
		/// Consumes seven space-terminated fields, each written over the start of buffer, so only
		/// the last remains there. The contents are not checked.
		/// </summary>
		public void ReadChecksumReply(SGPipe pipe, byte[] buffer)
		{
			for (int i = 0; i != 7; ++i)
			{
				pipe.ReadUntil(ref buffer, 0, buffer.Length, 0x20);
			}
		}

		/// <summary>
		/// The jump command gets no reply read of its own; the ten menu lines that follow are what
		/// confirm the boot loader is running.
		/// </summary>
		public void UpdateMonitor(SGPipe pipe)
		{
			byte[] buffer = new byte[bufferLength];

			JumpToBootLoader(pipe);
			ReadMenu(pipe);
			pipe.Write("l\r");
			pipe.ReadUntil(ref buffer, 0, buffer.Length, xon);

			using (MemoryStream stream = new MemoryStream(Properties.Resources.SGARMON))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					TransmitSRecFile(pipe, reader, FlashSector.Monitor);
				}
			}
		}

		private void TransmitSRecFile(SGPipe pipe, StreamReader reader, FlashSector sector)
		{
			// Count reads the reader to its end to size the progress bar. The count includes any
			// exit-record line, so the bar is set to full explicitly after termination.
			var SRecords = reader.AsEnumerable().AsParallel();

			switch (sector)
			{
				case FlashSector.Monitor:
					updateInfo.bootLoaderProgressMaximum = SRecords.Count();
					break;

				case FlashSector.Application:
					updateInfo.mainApplicationProgressMaximum = SRecords.Count();
					break;
			}

			// The counting pass consumed the stream, and AsEnumerable does not rewind, so without
			// this seek the loop would see no lines.
			reader.BaseStream.Seek(0, SeekOrigin.Begin);

			// The query is lazy, so each line is read from the stream only as the foreach reaches
			// it.
			var SRecordLines = from line in reader.AsEnumerable() where !line.Contains(srecExitCommand) select line;

			foreach (string line in SRecordLines)
			{
				ProcessSRecordLine(pipe, line);

				switch (sector)
				{
					case FlashSector.Monitor:
						updateInfo.bootLoaderProgressValue += 1.0;
						break;
					case FlashSector.Application:
						updateInfo.mainApplicationProgressValue += 1.0;
						break;
				}
			}

			ProcessTerminationRecord(pipe, sector);

			switch (sector)
			{
				case FlashSector.Monitor:
					updateInfo.bootLoaderProgressValue = updateInfo.bootLoaderProgressMaximum;
					break;
				case FlashSector.Application:
					updateInfo.mainApplicationProgressValue = updateInfo.mainApplicationProgressMaximum;
					break;
			}
		}

		/// <summary>
		/// Up to five attempts; a write failure counts as one. A read timeout inside
		/// TerminationTransmittedCorrectly is not caught here.
		/// </summary>
		private void ProcessTerminationRecord(SGPipe pipe, FlashSector sector)
		{
			bool transmittedCorrectly = false;
			bool timeout_write = false;
			int tries = 0;

			while (!transmittedCorrectly && tries < 5)
			{
				try
				{
					pipe.Write(srecExitCommand + "\r\r");
				}
				catch
				{
					timeout_write = true;
				}
				if (!timeout_write && TerminationTransmittedCorrectly(pipe, sector))
					transmittedCorrectly = true;
				else
				{
					timeout_write = false;
					++tries;
				}
			}
		}

		private void ProcessSRecordLine(SGPipe pipe, string line)
		{
			bool transmittedCorrectly = false;
			bool timeout_write = false;
			int tries = 0;

			// Each line is sent with CR and retried up to five times until the two-byte
			// acknowledgement arrives. After five failures it raises an error, so no further line
			// follows.
			while (!transmittedCorrectly && tries < 5)
			{
				try
				{
					pipe.Write(line + "\r");
				}
				catch
				{
					timeout_write = true;
				}
				if (!timeout_write && SRecordTransmittedCorrectly(pipe))
					transmittedCorrectly = true;
				else
				{
					timeout_write = false;
					++tries;
				}
			}

			if (!transmittedCorrectly)
				throw new Exception(string.Format("The unit did not acknowledge the S-record {0}", line));
		}

		private void JumpToBootLoader(SGPipe pipe)
		{
			pipe.Write("SYSTEM:DEBUG:JUMP\r");
		}

		/// <summary>
		/// Each ReadTillNewline waits for a CRLF-terminated line. If the unit sends fewer than ten
		/// lines, the port's read timeout throws out of the update.
		/// </summary>
		private void ReadMenu(SGPipe pipe)
		{
			for (int i = 0, numLines = 10; i != numLines; ++i)
			{
				pipe.ReadTillNewline();
			}
		}

		private bool SRecordTransmittedCorrectly(SGPipe pipe)
		{
			// Any read failure, including a timeout, counts as a failed attempt.
			byte first;
			byte second;

			try
			{
				first = pipe.ReadByte();
				second = pipe.ReadByte();
			}
			catch
			{
				return false;
			}

			// Both bytes must match in this order. The same two bytes reversed count as a failure
			// and cause a resend.
			if (first == xon && second == successCharacter)
				return true;

			return false;
		}

		private bool TerminationTransmittedCorrectly(SGPipe pipe, FlashSector sector)
		{
			byte[] buffer = new byte[bufferLength];
			int numLinesExpected;

			switch (sector)
			{
				case FlashSector.Monitor:
					numLinesExpected = 3;
					break;
				case FlashSector.Application:
					numLinesExpected = 2;
					break;
				default:
					numLinesExpected = 3;
					break;
			}

			// Waits for three replies ending in xon for the monitor and two for the
			// application, then returns true. A read timeout here is not caught and leaves the
			// retry loop.
			for (int i = 0; i != numLinesExpected; ++i)
			{
				pipe.ReadUntil(ref buffer, 0, buffer.Length, xon);
			}

			return true;
		}
	}
}
