/*
 * WPF converter mapping true to Visible and false to Hidden, which keeps the element's layout
 * space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MelveRen
{
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class VisibilitySetter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only Visible maps back to true; Hidden and Collapsed both give false.
			return (Visibility)value == Visibility.Visible;
		}
	}
}
