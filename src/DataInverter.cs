/*
 * WPF converter that negates a bool in both directions, so Convert and ConvertBack give the same
 * result and round-trip.
 */
using System;
using System.Windows.Data;

namespace MelveRen
{
	[ValueConversion(typeof(bool), typeof(bool))]
	public class DataInverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a boxed bool makes the cast throw.
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
