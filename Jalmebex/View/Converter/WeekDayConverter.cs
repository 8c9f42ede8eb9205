/*
 * One-way converter that turns a date string into an abbreviated weekday name. It parses and
 * formats with the Localizer's culture and ignores the binding's culture argument. A null value
 * gives null, and ConvertBack throws NotSupportedException.
 */
using Jalmebex.Util;
using System;
using System.Windows.Data;

namespace Jalmebex.View.Converter
{
    public class WeekDayConverter : IValueConverter
    {
        private static Localizer localizer = new Localizer();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;
            // A non-string value fails the cast, and text the culture cannot parse makes
            // DateTime.Parse throw.
            return DateTime.Parse((string)value, localizer.CultureInfo.DateTimeFormat).ToString("ddd", localizer.CultureInfo);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
