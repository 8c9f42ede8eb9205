using System.Windows;
using System.Windows.Controls;
using Jalmebex.Util;
using Jalmebex.Event;
using ZenneLix;
using System.Windows.Threading;
using System;

namespace Jalmebex.View.Controls
{
    public partial class AutoSaveFeedback : UserControl
    {
        private StateHandler<StateEventArgs> stateHandler;
        private Localizer localizer = new Localizer();
        private DateTime savedAt;

        public AutoSaveFeedback()
        {
            InitializeComponent();
            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add(StateCode.ModelSaved, OnModelSaved);
            // Only ModelSaved is handled. It reveals the notice and stamps it.
            StateEventControl.StateEvent += (s, e) => stateHandler.Execute(e);

            localizer.PropertyChanged += (s, e) => {
                // A language change re-formats the notice on the UI thread, with the time of the
                // last save.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateText));
            };
        }

        private void OnModelSaved(StateEventArgs args)
        {
            Latest.Visibility = Visibility.Visible;
            savedAt = DateTime.Now;
            UpdateText();
        }

        private void UpdateText()
        {
            // The localized format string gets the time as argument {0}.
            Latest.Text = string.Format(localizer["autosaveFeedback"], savedAt);
        }
    }
}
