/*
 * Returns the names of the serial ports currently present on the machine.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace MelveRen
{
	public static class ComPortLister
	{
		public static IEnumerable<string> GetPortNames()
		{
			return SerialPort.GetPortNames();
		}
	}
}
