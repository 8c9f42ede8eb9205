 /*
  * Decides whether a reading row is visible in one eye column of one list. It compares the list
  * being displayed with the row's owner and holder handler ids, and the column's eye with the eye
  * the reading was originally taken on. The binding must supply four values in a fixed order:
  * index 1 is the displayed list's id, index 2 is the row and index 3 says whether the column is
  * the right eye.
  */
 using System;
using System.Windows;
using System.Windows.Data;
using Jalmebex.DomainExt;

namespace Jalmebex.View.Converter
{
    public class HandlerIdVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object param, System.Globalization.CultureInfo culture)
        {
            long holderHandlerId = System.Convert.ToInt64(values[0]);
            long subjectToBeDisplayedId = System.Convert.ToInt64(values[1]);
            TonometerMeasurementExt rowSubject = values[2] as TonometerMeasurementExt;
            bool isRightEye = System.Convert.ToBoolean(values[3]);
            // When the row is still held by the list that owns it, it shows only in that list, in
            // both eye columns.
            if (rowSubject.HolderHandlerId == rowSubject.OwnerHandlerId)
            {
                if (subjectToBeDisplayedId == rowSubject.HolderHandlerId)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            // The row has moved and is being viewed in its owner list: only the column of the eye
            // it was originally taken on stays visible.
            if (subjectToBeDisplayedId == rowSubject.OwnerHandlerId)
            {
                if (rowSubject.RightEyeOriginal == isRightEye)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            // The row is being viewed in the list that now holds it. For example, with
            // RightEyeOriginal true and both values set, the right column is hidden and the left
            // column shows. With RightEyeOriginal false, the right column shows.
            if (subjectToBeDisplayedId == rowSubject.HolderHandlerId)
            {
                if (isRightEye)
                {
                    if (rowSubject.LeftEyeValue.IsEmpty || !rowSubject.RightEyeOriginal)
                        return Visibility.Visible;
                    else
                        return Visibility.Hidden;
                }
                else
                {
                    if (rowSubject.RightEyeValue.IsEmpty || rowSubject.RightEyeOriginal)
                        return Visibility.Visible;
                    else
                        return Visibility.Hidden;
                }
            }
            // Any list that neither owns nor holds the row hides it.
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
