/*
 * Holds a CalendarDay in a dependency property. Whenever a non-null day is set, the change
 * callback makes that day the control's DataContext, so the control's bindings read from it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalmebex.View.Controls
{
    public partial class CalendarDayControl : UserControl
    {
        public CalendarDay Day
        {
            get { return (CalendarDay)GetValue(DayProperty); }
            set { SetValue(DayProperty, value); }
        }

        public static readonly DependencyProperty DayProperty =
            DependencyProperty.Register("Day", typeof(CalendarDay), typeof(CalendarDayControl), 
            new PropertyMetadata(new PropertyChangedCallback(DayChangedCallback)));

        public CalendarDayControl()
        {
            InitializeComponent();
        }

        public static void DayChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            CalendarDayControl control = property as CalendarDayControl;
            // A null day leaves the previous DataContext in place.
            if(args.NewValue != null)
            {
                control.DataContext = args.NewValue;
                // Assigning the value the property already holds raises no further change
                // callback, so this does not recurse.
                control.Day = args.NewValue as CalendarDay;
            }
        }
    }
}
