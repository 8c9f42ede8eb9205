using System;
using System.Globalization;

namespace Jalmebex.Util
{
    /// <summary>
    /// Parses the times and numbers typed into the measurement list.
    /// </summary>
    public static class Internationalization
    {
        private static readonly string[] TimeFormats = { @"h\:mm", @"h\:mm\:ss", @"h\.mm", @"h\.mm\.ss" };

        public static bool IsValidTime(string text)
        {
            TimeSpan time;
            return TimeSpan.TryParseExact((text ?? "").Trim(), TimeFormats, CultureInfo.InvariantCulture, out time) && time < TimeSpan.FromDays(1);
        }

        public static TimeSpan ParseTime(string text)
        {
            return TimeSpan.ParseExact(text.Trim(), TimeFormats, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a decimal number written with either a dot or a comma.
        /// </summary>
        public static float ParseFloatNeutral(string text)
        {
            return float.Parse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
