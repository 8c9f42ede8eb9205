using Jalmebex.Util;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalmebex.View.Controls
{
    /// <summary>
    /// Month grid of CalendarDayControls for picking one day, used for LenderView's loan and
    /// return dates. PropertyChanged ("SelectedDay") is raised whenever the selection is set or
    /// cleared.
    /// </summary>
    public partial class DayCalendar : UserControl, INotifyPropertyChanged
    {
        private Localizer localizer = new Localizer();
        private DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private DateTime? selectedDate;
        private DateTime disableBeforeDay = DateTime.MinValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public DayCalendar()
        {
            InitializeComponent();
            FillMonth();
            // Month and weekday names follow the language.
            localizer.PropertyChanged += (s, e) => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(FillMonth));
        }

        /// <summary>
        /// The selected date as a short date string in the localizer's culture (what LenderView
        /// parses back with DateTime.Parse), or null when no day is selected.
        /// </summary>
        public string SelectedDay
        {
            get { return selectedDate.HasValue ? selectedDate.Value.ToString("d", localizer.CultureInfo) : null; }
        }

        /// <summary>
        /// Days before this one cannot be selected; a selection before it is cleared.
        /// </summary>
        public DateTime DisableBeforeDay
        {
            set
            {
                disableBeforeDay = value.Date;
                if (selectedDate < disableBeforeDay)
                {
                    SetSelectedDate(null);
                }
                else
                {
                    FillMonth();
                }
            }
        }

        private void SetSelectedDate(DateTime? date)
        {
            selectedDate = date;
            FillMonth();
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedDay"));
        }

        private void FillMonth()
        {
            CultureInfo culture = localizer.CultureInfo;
            MonthText.Text = month.ToString("MMMM yyyy", culture);
            // The grid starts on the culture's first weekday; the header gets that week's dates,
            // which WeekDayConverter turns into day names.
            int offset = ((int)month.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            WeekDayHeader.ItemsSource = Enumerable.Range(0, 7).Select(i => month.AddDays(i - offset).ToString("d", culture)).ToList();
            DaysGrid.Children.Clear();
            DaysGrid.FirstColumn = offset;
            for (DateTime date = month; date.Month == month.Month; date = date.AddDays(1))
            {
                CalendarDayControl control = new CalendarDayControl();
                control.Day = new CalendarDay(date, date >= disableBeforeDay, date == selectedDate);
                control.MouseLeftButtonUp += OnDayMouseLeftButtonUp;
                DaysGrid.Children.Add(control);
            }
        }

        private void OnDayMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CalendarDay day = ((CalendarDayControl)sender).Day;
            if (day.IsEnabled)
            {
                SetSelectedDate(day.Date);
            }
        }

        private void OnPreviousMonthClick(object sender, RoutedEventArgs e)
        {
            month = month.AddMonths(-1);
            FillMonth();
        }

        private void OnNextMonthClick(object sender, RoutedEventArgs e)
        {
            month = month.AddMonths(1);
            FillMonth();
        }
    }
}
