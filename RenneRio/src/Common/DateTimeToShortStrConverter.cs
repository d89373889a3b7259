/*
 * Converts a bound DateTime into text showing the day number, the full month name and the weekday
 * name, for use in Xamarin.Forms bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    public class DateTimeToShortStrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-DateTime value, null included, gives an empty string; the format uses the
            // current thread culture rather than the culture argument, e.g. "05 March Tuesday".
            return value is DateTime ? (value as DateTime?).Value.ToString("dd MMMM dddd") : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
    }
}
