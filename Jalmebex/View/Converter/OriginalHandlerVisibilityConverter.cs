/*
 * Decides whether a reading row shows in a list column. It does so only when that list is the
 * row's owner and the column matches the eye the reading was originally taken on.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalmebex.DomainExt;

namespace Jalmebex.View.Converter
{
    public class OriginalHandlerVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object param, System.Globalization.CultureInfo culture)
        {
            // Values order is fixed by the binding: holder id (unused here), reading row, whether
            // this column is the right eye, then the list id.
            long holderHandlerId = System.Convert.ToInt64(values[0]);
            TonometerMeasurementExt measurement = values[1] as TonometerMeasurementExt;
            bool eyeIsRight = System.Convert.ToBoolean(values[2]);
            long listId = System.Convert.ToInt64(values[3]);
            // The row is unmoved and viewed in its owner list. Here it also needs both eye values
            // present. For example, with RightEyeOriginal true and an empty left value, it is
            // hidden even in the right column.
            if (measurement.OwnerHandlerId == measurement.HolderHandlerId && listId == measurement.OwnerHandlerId)
            {
                return (!measurement.LeftEyeValue.IsNotEmpty || !measurement.RightEyeValue.IsNotEmpty || measurement.RightEyeOriginal != eyeIsRight) ? Visibility.Hidden : Visibility.Visible;
            }
            // In every other case the row is visible only in the owner list's column for the
            // original eye, and hidden in any other list.
            return listId == measurement.OwnerHandlerId ? (eyeIsRight == measurement.RightEyeOriginal ? Visibility.Visible : Visibility.Hidden) : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
