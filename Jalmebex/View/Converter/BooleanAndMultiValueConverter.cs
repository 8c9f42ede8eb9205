/*
 * Combines the values of a multi-binding with a logical AND. The conversion works one way only.
 */
using System;
using System.Windows.Data;

namespace Jalmebex.View.Converter
{
    class BooleanAndMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                // Only a real false counts. Nulls and non-boolean values are skipped, so { true,
                // null, "x" } gives true, and an empty array also gives true.
                if (value != null && value is bool && !((bool)value))
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
