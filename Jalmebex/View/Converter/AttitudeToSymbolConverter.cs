/*
 * Binding converter that shows a DeviceAttitude as a localized abbreviation; it works one way
 * only, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Jalmebex.Domain;
using ZenneLix;
using Jalmebex.Util;

namespace Jalmebex.View.Converter
{
    class AttitudeToSymbolConverter : IValueConverter
    {
        /// <summary>
        /// One static instance is shared by all conversions.
        /// </summary>
        private static Localizer localizer = new Localizer();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "";

            // Unboxing throws if the bound value is not a DeviceAttitude; null returns an empty
            // string above, and any enum value outside the three cases below also yields an empty
            // string.
            DeviceAttitude attitude = (DeviceAttitude)value;

            switch (attitude)
            {
                case DeviceAttitude.Undefined:
                    return localizer["notKnownAbbreviation"];
                case DeviceAttitude.Horizontal:
                    return localizer["horizontalAbbreviation"];
                case DeviceAttitude.Vertical:
                    return localizer["verticalAbbreviation"];
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
