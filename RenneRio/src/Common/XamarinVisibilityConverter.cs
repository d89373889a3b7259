/*
 * Passes a bound value through as a bool in both directions. Only a boxed true stays true; false,
 * null or a non-bool such as the string "true" gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    /// <summary>
    /// Shows the element when the value is true.
    /// </summary>
    public class XamarinVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool visible && visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack mirrors Convert, so a two-way binding writes back only true or false.
            return value is bool visible && visible;
        }
    }
}
