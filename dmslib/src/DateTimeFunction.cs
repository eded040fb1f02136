using System;
using System.Globalization;
using System.Linq;

namespace dmslib
{
    public static class DateTimeFunction
    {
        const string SqlFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        static readonly string[] SqlFormats = { SqlFormat, "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss" };

        public static string ConvertToSqlFormat(DateTime dt)
        {
            return dt.ToString(SqlFormat, CultureInfo.InvariantCulture);
        }

        public static bool ParseFromSQLFormat(string s, out DateTime dt)
        {
            return DateTime.TryParseExact((s ?? "").Trim(), SqlFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        // Splits the time stamp (written in 'format') off the start of an import line. A format that ends with a
        // separator ends the stamp at that separator's occurrence; "sss"/"mmm"/"hhh" mean elapsed seconds/minutes/hours.
        // Imex shows a tab in the format as the text "\t"; leading spaces of the line (LAS columns) are skipped.
        public static bool ExcludeDatetime(string line, string format, out DateTime dt, out string rest, bool trimRest)
        {
            dt = default(DateTime);
            rest = "";
            if (string.IsNullOrEmpty(line) || string.IsNullOrEmpty(format)) return false;
            line = line.TrimStart(' ');
            format = format.Replace("\\t", "\t");
            char sep = format[format.Length - 1];
            string pattern = format;
            int end = Math.Min(format.Length, line.Length);
            if (!char.IsLetter(sep))
            {
                pattern = format.Substring(0, format.Length - 1);
                int count = format.Count(c => c == sep), i = -1;
                for (int n = 0; n < count; n++)
                {
                    i = line.IndexOf(sep, i + 1);
                    if (i < 0) { i = line.Length; break; }
                }
                end = Math.Min(i + 1, line.Length);
            }
            string text = line.Substring(0, end).TrimEnd(sep);
            rest = line.Substring(end);
            if (trimRest) rest = rest.Trim();

            double elapsed;
            if (pattern.StartsWith("sss") || pattern.StartsWith("mmm") || pattern.StartsWith("hhh"))
            {
                if (!ConvertDouble.TryConvertToDouble(text, out elapsed)) return false;
                TimeSpan ts = pattern[0] == 's' ? TimeSpan.FromSeconds(elapsed) : pattern[0] == 'm' ? TimeSpan.FromMinutes(elapsed) : TimeSpan.FromHours(elapsed);
                dt = new DateTime(ts.Ticks);
                return true;
            }
            return DateTime.TryParseExact(text.Trim(), pattern.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        // True when the format holds a date (day, month or year), not only a time.
        public static bool IsFuLLFormat(string format)
        {
            return !string.IsNullOrEmpty(format) && (format.Contains('d') || format.Contains('M') || format.Contains('y'));
        }

        public static DateTime CombineDateTime(DateTime date, DateTime time)
        {
            return date.Date + time.TimeOfDay;
        }
    }
}
