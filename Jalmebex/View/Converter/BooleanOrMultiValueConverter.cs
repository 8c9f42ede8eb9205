/*
 * Combines multi-binding values with a logical OR: true as soon as any value is a boolean true,
 * otherwise false, so null, non-boolean and empty inputs give false. Converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Jalmebex.View.Converter
{
    public class BooleanOrMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value != null && value is bool && (bool) value)
                {
                    return true;
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
