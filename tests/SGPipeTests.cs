using System;
using System.Text;
using Xunit;

namespace MelveRen.Tests
{
	public class SGPipeTests
	{
		[Fact]
		public void OpeningAMissingPortThrowsNamingThePort()
		{
			string name = "/dev/ttyMissingUnit";

			Exception error = Assert.Throws<Exception>(() => new SGPipe(name).Open());

			Assert.Contains(name, error.Message);
		}

		[Fact]
		public void ReadUntilStopsWhenAStretchFillsTheBuffer()
		{
			byte[] buffer = new byte[8];
			int read = 0;

			Unit.Run(port =>
			{
				SGPipe pipe = new SGPipe(port);
				pipe.Open();
				pipe.Write("SYSTEM:DEBUG:JUMP\r");
				// ReadUntil stops when the eight-byte buffer fills before any CR LF arrives,
				// returning the count read and keeping the reply's first eight characters.
				read = pipe.ReadUntil(ref buffer, new byte[] { (byte)'\r', (byte)'\n' });
				pipe.Close();
			});

			Assert.Equal(8, read);
			Assert.Equal("Bootload", Encoding.ASCII.GetString(buffer));
		}
	}
}
