/*
 * Maps a selected flag to the filled or empty radio image for a single-choice row, one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneRio.Common
{
    /// <summary>
    /// A single-choice row: the filled or the empty radio image.
    /// </summary>
    public class ChoiceAnswerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, false or any non-bool value falls to the empty radio image.
            return ImageSource.FromFile(value is bool selected && selected ? "radio_checked.png" : "radio_unchecked.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
