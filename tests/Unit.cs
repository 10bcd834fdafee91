using System;
using System.Diagnostics;
using System.IO;

namespace MelveRen.Tests
{
	/// <summary>
	/// Runs stubs/unit.py, the stand-in for the unit, while work uses its serial port, then returns
	/// what the stand-in reported.
	/// </summary>
	static class Unit
	{
		public static string Run(Action<string> work)
		{
			ProcessStartInfo start = new ProcessStartInfo("python3", Path.Combine(AppContext.BaseDirectory, "unit.py"));
			start.RedirectStandardOutput = true;

			using (Process unit = Process.Start(start))
			{
				try
				{
					work(unit.StandardOutput.ReadLine());
				}
				finally
				{
					unit.Kill();
				}
				return unit.StandardOutput.ReadToEnd();
			}
		}
	}
}
