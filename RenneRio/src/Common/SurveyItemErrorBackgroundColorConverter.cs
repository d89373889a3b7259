using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    /// <summary>
    /// A question row that holds an error is shown in light red.
    /// </summary>
    public class SurveyItemErrorBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool error && error ? Color.FromHex("#FFCDD2") : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
