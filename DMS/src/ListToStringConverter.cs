/*
 * Joins a List<int> into a comma separated string for display, so [3, 7] becomes "3,7"; any other
 * value, including null, gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace DMS
{
    /// <summary>
    /// Local interface converter class. Turns a list of integers into a comma separated string.
    /// </summary>
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = "";
            if (value is List<int>)
            {
                foreach (var i in (List<int>)value)
                {
                    ret = ret + i.ToString() + ",";
                }
                // Each number adds a trailing comma, so the last one is cut off: [5] builds "5,"
                // and returns "5", while an empty list stays "".
                if (ret.Length > 1)
                    ret = ret.Remove(ret.Length - 1, 1);
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
