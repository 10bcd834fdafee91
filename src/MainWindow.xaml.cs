/*
 * Main window code-behind. It creates the UpdateInfo that serves as the binding source and hands
 * the same instance to FlashUpdater, which is how progress written on the worker thread reaches
 * the bars. A confirmed Start runs PerformUpdate on a BackgroundWorker. Browse fills in the update
 * file, and the hyperlink opens the home page through the shell.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace MelveRen
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		const string home_page = "http://www.powersupplyvendor.example";
		private FlashUpdater flashUpdater { get; set; }
		private BackgroundWorker backgroundProgrammer { get; set; }
		private UpdateInfo updateInfo { get; set; }

		public MainWindow()
		{
			InitializeComponent();
			setUpMessagePassing();
		}

		private void setUpMessagePassing()
		{
			updateInfo = new UpdateInfo();
			this.DataContext = updateInfo;

			// When the combo already has items, the first one becomes the default port, so Start
			// works without an explicit choice.
			if (!ComPortCombo.Items.IsEmpty)
			{
				updateInfo.comPort = (string)ComPortCombo.Items[0];
			}
		}

		/// <summary>
		/// The URI carried by the navigation event is ignored; the fixed home page constant is
		/// always opened.
		/// </summary>
		private void NavigateWebSite(object sender, RequestNavigateEventArgs e)
		{
			LaunchWebPage(home_page);
		}

		/// <summary>
		/// With shell execute, the system's default handler opens the URL. Any start failure
		/// returns false instead of throwing.
		/// </summary>
		public bool LaunchWebPage(string url)
		{
			Process p = new Process();
			p.StartInfo.FileName = url;
			p.StartInfo.UseShellExecute = true;

			try
			{
				p.Start();
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void StartButtonClick(object sender, RoutedEventArgs e)
		{
			// Only Yes starts the update; No and Cancel both leave everything unchanged.
			if (MessageBox.Show("Once the update begins it cannot be interrupted.\nAre you sure you wish to continue?", "Confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				// The flag is set before the worker starts and cleared only in RunWorkerCompleted.
				updateInfo.updating = true;
				flashUpdater = new FlashUpdater(updateInfo);
				backgroundProgrammer = new BackgroundWorker();
				// Errors are caught and shown inside DoWork and mark the work cancelled, so
				// RunWorkerCompleted always runs and reports completion only when none arose.
				backgroundProgrammer.DoWork += (s, args) => 
				{ 
					try 
					{ 
						flashUpdater.PerformUpdate(); 
					} 
					catch (Exception ex) 
					{ 
						MessageBox.Show(ex.Message, "Programming Error", MessageBoxButton.OK, MessageBoxImage.Hand); 
						args.Cancel = true;
					} 
				};
				backgroundProgrammer.RunWorkerCompleted += (s, args) =>
				{
					updateInfo.updating = false;  
					if (!args.Cancelled)
						MessageBox.Show("Programming Completed", "Flash Updated", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
				};
				backgroundProgrammer.RunWorkerAsync();
			}
		}

		private void StopButtonClick(object sender, RoutedEventArgs e)
		{
			updateInfo.updating = false;
		}

		private void BrowseButtonClick(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.DefaultExt = ".ABS";
			ofd.Filter = "S-Record (.ABS)|*.ABS";
			// The folder of the last chosen file is used as the starting location.
			ofd.InitialDirectory = System.IO.Path.GetDirectoryName(updateInfo.updateFile);

			if (ofd.ShowDialog() == true)
			{
				updateInfo.updateFile = ofd.FileName;
			}
		}
	}
}
