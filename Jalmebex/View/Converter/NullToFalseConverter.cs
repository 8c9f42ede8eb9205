/*
 * Value converter that yields false for null and true for anything else; ConvertBack throws, so it
 * fits only one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmebex.View.Converter
{
    class NullToFalseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value == null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
