using System;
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
			UpdateInfo updateInfo = new UpdateInfo();

			// Five lines: an S0 header, three S1 data records and an S7 end record. Progress
			// counts all five lines, while the report counts four stored records.
			string report = RunUpdate(updateInfo, new[]
			{
				"S006000041505018",
				"S107100001020304DE",
				"S1071008090A0B0CB6",
				"S105100C1020AE",
				"S70500101400D6"
			}, (flashUpdater, pipe, application) => flashUpdater.UpdateApplication(pipe, application));

			using (StreamReader monitor = new StreamReader(new MemoryStream(Properties.Resources.SGARMON)))
				Assert.Equal(monitor.AsEnumerable().Count(), updateInfo.bootLoaderProgressMaximum);
			Assert.Equal(updateInfo.bootLoaderProgressMaximum, updateInfo.bootLoaderProgressValue);
			Assert.Equal(5.0, updateInfo.mainApplicationProgressMaximum);
			Assert.Equal(updateInfo.mainApplicationProgressMaximum, updateInfo.mainApplicationProgressValue);
			Assert.Contains("load monitor: 1 records stored, 0 refused", report);
			Assert.Contains("load application: 4 records stored, 0 refused", report);
			// The ten data bytes 01 to 04, 09 to 0C, 10 and 20 sum to 100, which is hex 64.
			Assert.Contains("programmed: 10 bytes, checksum 0064", report);
		}

		[Fact]
		public void RecordRefusedFiveTimesStopsTheUpdate()
		{
			string report = RunUpdate(new UpdateInfo(), new[]
			{
				"S107100001020304DE",
				"S107100405060708CB",
				"S1071008090A0B0CB6",
				"S70500101400D6"
			}, (flashUpdater, pipe, application) =>
			{
				// Catching the throw inside the callback lets RunUpdate still close the pipe, and
				// the message must name the refused record.
				Exception error = Assert.Throws<Exception>(() => flashUpdater.UpdateApplication(pipe, application));
				Assert.Contains("S107100405060708CB", error.Message);
			});

			// Five refusals of the second record end the update, so the third record is never sent
			// and nothing is programmed.
			Assert.Equal(5, report.Split('\n').Count(line => line == "refused: S107100405060708CB"));
			Assert.DoesNotContain("S1071008090A0B0CB6", report);
			Assert.DoesNotContain("programmed", report);
		}

		/// <summary>
		/// Writes the application file, opens the stand-in's port and loads the monitor as
		/// PerformUpdate does, then hands on to loadApplication.
		/// </summary>
		static string RunUpdate(UpdateInfo updateInfo, string[] application, Action<FlashUpdater, SGPipe, FileInfo> loadApplication)
		{
			// The random name ends in .ABS, and the finally block deletes the file even when the
			// update throws.
			updateInfo.updateFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ABS");
			File.WriteAllLines(updateInfo.updateFile, application);

			try
			{
				return Unit.Run(port =>
				{
					updateInfo.comPort = port;
					FlashUpdater flashUpdater = new FlashUpdater(updateInfo);
					SGPipe pipe = flashUpdater.GetSerialPortConnection();
					flashUpdater.UpdateMonitor(pipe);
					loadApplication(flashUpdater, pipe, new FileInfo(updateInfo.updateFile));
					pipe.Close();
				});
			}
			finally
			{
				File.Delete(updateInfo.updateFile);
			}
		}
	}
}
