/*
 * Binding source shared by the main window and FlashUpdater. It holds the port name, update file
 * path, updating flag, and the value, minimum and maximum of two progress bars. Every setter
 * stores the value and raises PropertyChanged only when it differs from the stored one. The event
 * is raised on whichever thread called the setter, including the update worker.
 */
using System.ComponentModel;

namespace MelveRen
{
	public class UpdateInfo : INotifyPropertyChanged
	{
		// *** Notification Strings ***
		const string comPortName = "comPort";
		const string updateFileName = "updateFile";
		const string updatingName = "updating";
		/// <summary>
		/// Each string must equal its property's name, as here bootLoaderProgressValue, because
		/// bindings match events by name. Renaming a property means changing its string too.
		/// </summary>
		const string bootLoaderProgressName = "bootLoaderProgressValue";
		const string bootLoaderProgressMaximumName = "bootLoaderProgressMaximum";
		const string bootLoaderProgressMinimumName = "bootLoaderProgressMinimum";
		const string mainApplicationProgressName = "mainApplicationProgressValue";
		const string mainApplicationProgressMaximumName = "mainApplicationProgressMaximum";
		const string mainApplicationProgressMinimumName = "mainApplicationProgressMinimum";

		// *** Event Handlers ***
		public event PropertyChangedEventHandler PropertyChanged;

		// *** Backing Fields ***
		private string _comPort;
		private string _updateFile;
		
		private bool _updating;
		private double _bootLoaderProgressValue;
		private double _bootLoaderProgressMaximum;
		private double _bootLoaderProgressMinimum;
		private double _mainApplicationProgressValue;
		private double _mainApplicationProgressMaximum;
		private double _mainApplicationProgressMinimum;

		// *** Constructor ***
		public UpdateInfo()
		{
			// Starting the strings as empty lets the first comparison in the comPort and
			// updateFile setters call Equals on a non-null field.
			_updateFile = string.Empty;
			_comPort = string.Empty;
			_updating = false;

			_bootLoaderProgressMinimum = 0.0;
			// A default maximum of 100 gives the bars a valid range until TransmitSRecFile sets
			// the real line counts.
			_bootLoaderProgressMaximum = 100.0;
			_bootLoaderProgressValue = _bootLoaderProgressMinimum;

			_mainApplicationProgressMinimum = 0.0;
			_mainApplicationProgressMaximum = 100.0;
			_mainApplicationProgressValue = _mainApplicationProgressMinimum;
		}

		// *** Private Notify Method ***
		private void notifyPropertyChanged(string text)
		{
			// There are no subscribers until a binding attaches, so the event can be null.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(text));
			}
		}

		// *** Public Properties ***
		public string comPort
		{
			set
			{
				// Assigning the current value raises nothing; for example, choosing the same port
				// twice sends one notification.
				if (!_comPort.Equals(value))
				{
					_comPort = value;
					notifyPropertyChanged(comPortName);
				}
			}
			get
			{
				return _comPort;
			}
		}
		public string updateFile
		{
			set
			{
				if (!_updateFile.Equals(value))
				{
					_updateFile = value;
					notifyPropertyChanged(updateFileName);
				}
			}
			get
			{
				return _updateFile;
			}
		}
		public bool updating
		{
			set
			{
				if (!_updating.Equals(value))
				{
					_updating = value;
					notifyPropertyChanged(updatingName);
				}
			}
			get
			{
				return _updating;
			}
		}
		public double bootLoaderProgressValue
		{
			set
			{
				// The comparison is exact, so each += 1.0 from TransmitSRecFile changes the value
				// and raises one event per record.
				if (_bootLoaderProgressValue != value)
				{
					_bootLoaderProgressValue = value;
					notifyPropertyChanged(bootLoaderProgressName);
				}
			}
			get
			{
				return _bootLoaderProgressValue;
			}
		}
		public double mainApplicationProgressValue
		{
			set
			{
				if (_mainApplicationProgressValue != value)
				{
					_mainApplicationProgressValue = value;
					notifyPropertyChanged(mainApplicationProgressName);
				}
			}
			get
			{
				return _mainApplicationProgressValue;
			}
		}
		public double bootLoaderProgressMaximum
		{
			set
			{
				if (_bootLoaderProgressMaximum != value)
				{
					_bootLoaderProgressMaximum = value;
					notifyPropertyChanged(bootLoaderProgressMaximumName);
				}
			}
			get
			{
				return _bootLoaderProgressMaximum;
			}
		}
		public double bootLoaderProgressMinimum
		{
			set
			{
				if (_bootLoaderProgressMinimum != value)
				{
					_bootLoaderProgressMinimum = value;
					notifyPropertyChanged(bootLoaderProgressMinimumName);
				}
			}
			get
			{
				return _bootLoaderProgressMinimum;
			}
		}
		public double mainApplicationProgressMaximum
		{
			set
			{
				if (_mainApplicationProgressMaximum != value)
				{
					_mainApplicationProgressMaximum = value;
					notifyPropertyChanged(mainApplicationProgressMaximumName);
				}
			}
			get
			{
				return _mainApplicationProgressMaximum;
			}
		}
		public double mainApplicationProgressMinimum
		{
			set
			{
				if (_mainApplicationProgressMinimum != value)
				{
					_mainApplicationProgressMinimum = value;
					notifyPropertyChanged(mainApplicationProgressMinimumName);
				}
			}
			get
			{
				return _mainApplicationProgressMinimum;
			}
		}
	}
}
