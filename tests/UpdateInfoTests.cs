/*
 * Checks that UpdateInfo raises PropertyChanged for each of its nine properties when a value
 * changes, and not when the same value is set again.
 */
using System.Collections.Generic;
using Xunit;

namespace MelveRen.Tests
{
	public class UpdateInfoTests
	{
		/// <summary>
		/// The window's bindings hear a property only by its own name, once for each change.
		/// </summary>
		[Fact]
		public void EachPropertyRaisesItsOwnNameOnceAndOnlyOnChange()
		{
			UpdateInfo info = new UpdateInfo();
			List<string> raised = new List<string>();
			info.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			// Every property is set twice with the same value, so a second event for any of them
			// would make the list longer than nine names.
			info.comPort = "COM3";
			info.comPort = "COM3";
			info.updateFile = "UPDATE.ABS";
			info.updateFile = "UPDATE.ABS";
			info.updating = true;
			info.updating = true;
			info.bootLoaderProgressValue = 1.0;
			info.bootLoaderProgressValue = 1.0;
			info.bootLoaderProgressMaximum = 2.0;
			info.bootLoaderProgressMaximum = 2.0;
			info.bootLoaderProgressMinimum = 0.5;
			info.bootLoaderProgressMinimum = 0.5;
			info.mainApplicationProgressValue = 1.0;
			info.mainApplicationProgressValue = 1.0;
			info.mainApplicationProgressMaximum = 2.0;
			info.mainApplicationProgressMaximum = 2.0;
			info.mainApplicationProgressMinimum = 0.5;
			info.mainApplicationProgressMinimum = 0.5;

			// The expected names follow the order of the assignments, one entry for each property.
			Assert.Equal(new[] { "comPort", "updateFile", "updating", "bootLoaderProgressValue", "bootLoaderProgressMaximum", "bootLoaderProgressMinimum", "mainApplicationProgressValue", "mainApplicationProgressMaximum", "mainApplicationProgressMinimum" }, raised);
		}
	}
}
