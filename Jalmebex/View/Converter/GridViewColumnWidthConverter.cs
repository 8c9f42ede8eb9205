/*
 * Adds up the ActualWidth of the first N columns of a GridView, with N taken from the converter
 * parameter, and returns the sum as a double.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace Jalmebex.View.Converter
{
    public class GridViewColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            GridView gridView = value as GridView;
            // A null parameter gives N = 0 and a sum of 0. For example, parameter "2" with column
            // widths 70 and 120 gives 190.
            int columns = param != null ? System.Convert.ToInt32(param) : 0;
            return gridView.Columns.Take(columns).Select(c => c.ActualWidth).Sum();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
