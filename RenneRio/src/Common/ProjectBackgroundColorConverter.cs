using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    /// <summary>
    /// A panel the household takes part in is shown white, one it does not take part in grey.
    /// </summary>
    public class ProjectBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool active && active ? Color.White : Color.LightGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
