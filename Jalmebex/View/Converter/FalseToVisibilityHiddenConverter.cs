/*
 * One-way binding converter that shows an element for true and hides it for false while it keeps
 * its layout space; converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalmebex.View.Converter
{
    public class FalseToVisibilityHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object param,
                              System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; null or any other type throws at the cast.
            return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
