/*
 * Converts a bound value to display text by calling its ToString, so the result follows the
 * value's default formatting; converting back is not supported and always throws.
 */
using System;
using System.Windows.Data;

namespace JobReport
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
