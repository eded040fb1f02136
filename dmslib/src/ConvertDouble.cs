/*
 * Number helpers that do not depend on the culture. Parsing accepts either decimal separator;
 * rounding clamps the digit count to what Math.Round allows.
 */
using System;
using System.Globalization;

namespace dmslib
{
    public static class ConvertDouble
    {
        // Accepts '.' and ',' as decimal separator.
        public static bool TryConvertToDouble(string text, out double value)
        {
            // " 1,5 " becomes "1.5" and parses to 1.5. The Unicode minus U+2212 becomes '-', so
            // "−2,5" gives -2.5. A group separator fails: "1,234.5" turns into "1.234.5".
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            return double.TryParse(text.Trim().Replace(',', '.').Replace('\u2212', '-'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static double ToDouble(double value, int digits)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) return value;
            // digits is clamped to 0..15, the range Math.Round accepts, so 20 rounds to 15 places
            // and -1 to 0. NaN and infinities pass through unchanged.
            return Math.Round(value, Math.Max(0, Math.Min(15, digits)));
        }

        public static string ToString(double value, int digits)
        {
            // The text uses the current culture, unlike the parser.
            return ToDouble(value, digits).ToString();
        }
    }
}
