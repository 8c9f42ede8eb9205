using Jalmebex.DomainExt;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Jalmebex.View.Resources
{
    /// <summary>
    /// Converters that DeviceMeasurementList.xaml reaches through x:Static.
    /// </summary>
    public static class Converter
    {
        public static readonly IValueConverter RightEyeBackgroundConverter = new EyeBackgroundConverter();
        public static readonly IValueConverter LeftEyeBackgroundConverter = new EyeBackgroundConverter();

        /// <summary>
        /// Takes the whole row (TonometerMeasurementExt): a deleted row, which includes an invalid
        /// reading, is grey. Other rows are transparent rather than null, so an empty cell still
        /// takes the mouse. The binding has no path, so the brush is chosen once per row.
        /// </summary>
        private class EyeBackgroundConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                TonometerMeasurementExt row = value as TonometerMeasurementExt;
                return row != null && row.IsDeleted ? Brushes.LightGray : Brushes.Transparent;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
