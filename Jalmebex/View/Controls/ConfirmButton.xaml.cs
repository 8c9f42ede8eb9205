/*
 * Button that counts down once a second and runs a stored action when the count runs out, unless
 * it is clicked first. StartCount shows the button, stores the action and starts the timer, and
 * each tick decrements the counter and rewrites the label. Both running out and clicking go
 * through Cleanup, which stops the timer, hides the button and discards the action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Jalmebex.View.Controls
{
    public class ConfirmButton : Button
    {
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int), typeof(ConfirmButton), new PropertyMetadata(5));
        public static readonly DependencyProperty ConfirmTextProperty = DependencyProperty.Register("ConfirmText", typeof(string), typeof(ConfirmButton), new PropertyMetadata("Confirm"));

        public int Count
        {
            get
            {
                return (int)GetValue(CountProperty);
            }
            set
            {
                SetValue(CountProperty, value);
            }
        }

        public string ConfirmText
        {
            get
            {
                return (string)GetValue(ConfirmTextProperty);
            }
            set
            {
                SetValue(ConfirmTextProperty, value);
            }
        }

        private Action action = () => { };
        private DispatcherTimer timer;
        private int current;

        public ConfirmButton()
        {
            // Reads ConfirmText during construction, so a value set later from markup only appears
            // once SetText runs.
            this.Content = ConfirmText;

            timer = new DispatcherTimer(DispatcherPriority.Normal);
            timer.Interval = TimeSpan.FromMilliseconds(1000.0);
            timer.Tick += (s, e) =>
            {
                OnTick();
            };

            this.Click += (s, e) =>
            {
                Cleanup();   // Will stop if you click
            };
        }


        public void StartCount(Action action)
        {
            this.Visibility = Visibility.Visible;
            this.action = action;
            // With the default Count of 5 the label reads "Confirm (5)", then 4, 3, 2 and 1, and
            // the action runs on the fifth tick, about five seconds after the start; a Count of 0
            // or 1 fires on the first tick.
            this.current = this.Count;

            SetText(this.current);
            timer.Start();
        }

        private void OnTick()
        {
            current--;

            if (current < 1)
            {
                TimeIsUp();
                return;
            }

            SetText(current);
        }

        private void TimeIsUp()
        {
            action();
            Cleanup();
        }

        private void Cleanup()
        {
            timer.Stop();
            this.Visibility = Visibility.Hidden;
            this.action = () => { };
            // Resets the label to the full count so the next StartCount begins from a consistent
            // text.
            this.SetText(this.Count);
        }

        private void SetText(int count)
        {
            this.Content = ConfirmText + " (" + count + ")";
        }

    }


}
