/*
 * Maps a bound value to WPF Visibility. Only the int 1 shows the element, while any other int, any
 * non-int value and null collapse it.
 */
using System;
using System.Windows.Data;

namespace DataViewer
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                if ((int)value == 1)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            else
                return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so binding back to the source throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
