/*
 * One-way binding converter that multiplies the bound value by the converter parameter, both
 * converted to double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmebex.View.Converter
{
    public class ScalingConverter : IValueConverter
    {
        public Object Convert(Object obj, Type targetType, Object param, CultureInfo culture)
        {
            double value = obj == null ? 0 : System.Convert.ToDouble(obj);
            // A missing parameter gives factor 0, so the result is 0. For example, value 10 with
            // parameter "2" gives 20.
            double scalefactor = param == null ? 0 : System.Convert.ToDouble(param);

            return value * scalefactor;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
