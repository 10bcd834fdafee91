using System;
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
	}
}
