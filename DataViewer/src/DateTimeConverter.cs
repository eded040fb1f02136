using System;
using System.Windows.Data;

namespace DataViewer
{
    /// <summary>
    /// Converter for date time.
    /// -: Date time in database not initialized - next read will set date time.
    /// ---: The year of date time in database is not correct - something is wrong.
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                // Checked before the year test, because default(DateTime) is year 1 and would
                // otherwise show "---".
                if ((DateTime)value == default(DateTime))
                    return "-";

                if (((DateTime)value).Year < 2014)
                {
                    return "---";
                }
                
                // Formats with the thread's current culture, because the culture argument is not
                // used.
                return value.ToString();
            }
            // Values that are not DateTime pass through as their ToString text.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
