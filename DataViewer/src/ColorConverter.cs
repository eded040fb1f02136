/*
 * Wraps a color in a SolidColorBrush for WPF binding. A SerializedColor is first cast to a WPF
 * Color, and any other value is cast straight to Color.
 */
using dct;
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using dmslib;

namespace DataViewer
{
    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            if (value is SerializedColor)
            {
                return new SolidColorBrush((System.Windows.Media.Color)(SerializedColor)value);
            }
            else
                return new SolidColorBrush((System.Windows.Media.Color)value);
        }

        /// <summary>
        /// Returns only the brush's WPF Color, not a SerializedColor, even when the forward value
        /// was one.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return ((SolidColorBrush)value).Color;
        }
    }
}
