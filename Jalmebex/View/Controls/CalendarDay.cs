using System;

namespace Jalmebex.View.Controls
{
    /// <summary>
    /// One day cell of a DayCalendar, and the DataContext of its CalendarDayControl. The calendar
    /// builds new days whenever its month, selection or first allowed day changes.
    /// </summary>
    public class CalendarDay
    {
        public CalendarDay(DateTime date, bool isEnabled, bool isSelected)
        {
            Date = date;
            IsEnabled = isEnabled;
            IsSelected = isSelected;
        }

        public DateTime Date { get; private set; }

        public string Text
        {
            get { return Date.Day.ToString(); }
        }

        public bool IsEnabled { get; private set; }

        public bool IsSelected { get; private set; }
    }
}
