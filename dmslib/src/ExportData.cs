/*
 * Turns dates and values into text with the set-1 export options and writes CSV files. Separators
 * and formats are looked up by index on every call, so an index outside its list throws. WriteCsv
 * builds the whole file in memory, applying the optional date range and sample divider, and writes
 * it in one call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace dmslib
{
    // Text form of exported data, after the export options (set 1).
    public class ExportData
    {
        private readonly DataExportOptionsType options;

        /// <summary>
        /// Uses the saved Programs options.
        /// </summary>
        public ExportData(MainData mainData) : this(mainData, new DataExportOptionsType(mainData)) { }

        public ExportData(MainData mainData, DataExportOptionsType options)
        {
            this.options = options;
        }

        public string DataSeparator() { return DataExportOptionsType.separatorChars[options.DataSeparator1]; }

        public string DecimalSeparator() { return DataExportOptionsType.decimalSeparatorChars[options.DecimalSeparator1]; }

        public string DateTimeFormatDefault() { return options.timeformat; }

        public string ConvertDateTimeFormatDefault(DateTime dt)
        {
            // Uses timeformat, not the dateTimeFormats list.
            return dt.ToString(DateTimeFormatDefault(), CultureInfo.InvariantCulture);
        }

        public string ConvertDateTimeFormat(DateTime dt)
        {
            return dt.ToString(options.dateTimeFormats[options.DateTimeFormat1], CultureInfo.InvariantCulture);
        }

        public string GetChannelNamesString(List<string> names)
        {
            return string.Join(DataSeparator(), names);
        }

        // A missing value (NaN) gives an empty field.
        public string ConvertValue(double value)
        {
            if (double.IsNaN(value)) return "";
            // Example: 3.14159 with Digits1 = 3 and a comma decimal separator gives "3,142";
            // Math.Round rounds midpoints to even by default.
            return Math.Round(value, options.Digits1).ToString(CultureInfo.InvariantCulture).Replace(".", DecimalSeparator());
        }

        // CSV file (UTF-16): header "date/time" + channel names, then one line per record the filter
        // passes. Returns the number of lines written below the header.
        public int WriteCsv(string path, string timeHeader, List<string> channelNames, IEnumerable<KeyValuePair<DateTime, double[]>> records, ExportDataFilterType filter)
        {
            StringBuilder sb = new StringBuilder();
            List<string> header = new List<string> { timeHeader };
            header.AddRange(channelNames);
            sb.Append(GetChannelNamesString(header)).Append(Environment.NewLine);
            int index = 0, written = 0;
            foreach (KeyValuePair<DateTime, double[]> r in records)
            {
                // The sample divider counts within the date/time range.
                if (filter != null && filter.dateTimeEnabled && (r.Key < filter.startDateTime || r.Key > filter.endDateTime)) continue;
                // Example: divider 3 keeps the 1st, 4th and 7th record within the range.
                if (filter != null && filter.sampleFilterEnabled && filter.sampleDivider > 1 && index++ % filter.sampleDivider != 0) continue;
                sb.Append(ConvertDateTimeFormat(r.Key));
                foreach (double v in r.Value) sb.Append(DataSeparator()).Append(ConvertValue(v));
                sb.Append(Environment.NewLine);
                written++;
            }
            // Replaces any existing file, written as UTF-16 with a byte order mark.
            File.WriteAllText(path, sb.ToString(), Encoding.Unicode);
            return written;
        }
    }
}
