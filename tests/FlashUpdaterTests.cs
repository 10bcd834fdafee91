using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MelveRen.Tests
{
	public class FlashUpdaterTests
	{
		/// <summary>
		/// Runs what PerformUpdate runs for an existing file against the stand-in for the unit,
		/// which reports what it stored, refused and programmed.
		/// </summary>
		[Fact]
		public void UpdateLoadsMonitorAndApplicationAndProgramsTheUnit()
		{
			string application = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ABS");
			File.WriteAllLines(application, new[]
			{
				"S006000041505018",
				"S107100001020304DE",
				"S107100405060708CB",
				"S1071008090A0B0CB6",
				"S105100C1020AE",
				"S70500101400D6"
			});
			ProcessStartInfo start = new ProcessStartInfo("python3", Path.Combine(AppContext.BaseDirectory, "unit.py"));
			start.RedirectStandardOutput = true;
			UpdateInfo updateInfo = new UpdateInfo();
			string report;

			using (Process unit = Process.Start(start))
			{
				try
				{
					updateInfo.comPort = unit.StandardOutput.ReadLine();
					updateInfo.updateFile = application;
					FlashUpdater flashUpdater = new FlashUpdater(updateInfo);
					SGPipe pipe = flashUpdater.GetSerialPortConnection();
					flashUpdater.UpdateMonitor(pipe);
					flashUpdater.UpdateApplication(pipe, new FileInfo(updateInfo.updateFile));
					pipe.Close();
				}
				finally
				{
					unit.Kill();
					File.Delete(application);
				}
				report = unit.StandardOutput.ReadToEnd();
			}

			using (StreamReader monitor = new StreamReader(new MemoryStream(Properties.Resources.SGARMON)))
				Assert.Equal(monitor.AsEnumerable().Count(), updateInfo.bootLoaderProgressMaximum);
			Assert.Equal(updateInfo.bootLoaderProgressMaximum, updateInfo.bootLoaderProgressValue);
			Assert.Equal(6.0, updateInfo.mainApplicationProgressMaximum);
			Assert.Equal(updateInfo.mainApplicationProgressMaximum, updateInfo.mainApplicationProgressValue);
			Assert.Contains("load monitor: 1 records stored, 0 refused", report);
			Assert.Contains("load application: 4 records stored, 5 refused", report);
			Assert.Contains("programmed: 10 bytes, checksum 0064", report);
		}
	}
}
