/*
 * Value converter that calls Debugger.Break on every Convert and returns the value unchanged,
 * while ConvertBack always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using Xamarin.Forms;

namespace EventDrones1._4
{
	public class DummyConverter: IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Debugger.Break ();
			return value;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
