/*
 * Formats a bound DateTime as day and short month text for display, and works one way only.
 */
#region Using Directives

using System;
using System.Globalization;
using Xamarin.Forms;


#endregion

namespace RenneRio.Helpers
{
	public class DatetimeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return string.Empty;
			try
			{
				// For example, 5 March gives "05 Mar" under an English culture, because ToString
				// uses the current culture rather than the culture argument.
				return ((DateTime)value).ToString("dd MMM");
			}
			catch
			{
				// A value that is not a DateTime fails the cast and is returned unchanged.
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
