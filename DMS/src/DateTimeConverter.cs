/*
 * Formats values for one-way display bindings: a default DateTime shows as "-", dates before 2014
 * are logged through MainWindow.Instance.myLog and shown as "---", other dates and values use
 * their own ToString, and null shows as "-".
 */
using System;
using System.Windows.Data;

namespace DMS
{
    /// <summary>
    /// Local interface converter class. Formats dates shown in list views, data grids and alike spaces in MainWindow.
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                // new DateTime() is DateTime.MinValue, which serves here as the "no date" marker.
                if ((DateTime)value == new DateTime())
                    return "-";
                else
                {
                   if (((DateTime)value).Year < 2014)
                    {
                        MainWindow.Instance.myLog.Save("DateTimeConverter. Wrong date and time in database: " + value.ToString());
                        return "---";
                    }
                    else
                        return value.ToString();
                }
            }
            else
                return value != null ? value.ToString() : "-";
        }

        /// <summary>
        /// Conversion is one way, so a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
