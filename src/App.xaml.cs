using System.Windows;
using System.IO.Ports;

namespace MelveRen
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
	}
}
