using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    /// <summary>
    /// A multiple-choice row: the ticked or the empty check box image.
    /// </summary>
    public class MultiChoiceAnswerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool selected && selected ? "checkbox_checked.png" : "checkbox_unchecked.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
