/*
 * Turns colour text from a binding into a Xamarin.Forms Color, one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    /// <summary>
    /// A colour written as text ("#RRGGBB", "#AARRGGBB" or a colour name).
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty or non-string values give Transparent; any other text is parsed by
            // ColorTypeConverter, the same parser XAML uses for colour attributes.
            return string.IsNullOrEmpty(value as string) ? Color.Transparent : (Color)new ColorTypeConverter().ConvertFromInvariantString((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
