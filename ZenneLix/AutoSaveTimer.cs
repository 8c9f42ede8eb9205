using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalmebex.Domain;
using Jalmebex.Event;

namespace ZenneLix
{
    /// <summary>
    /// Timer, which saves Model periodically
    /// This wrapper was created since System.ComponentModel.Timer and System.Timers.Timer need non-empty constructor,
    /// but we need it in Control declaration
    /// </summary>
    public class AutoSaveTimer : Control
    {
        private static StateEventControl eventControl = new StateEventControl();
        /// <summary>
        /// The counter is static, so it is shared by every timer instance, and each instance also
        /// saves on its own.
        /// </summary>
        private static int backupTime = 0;

        public const int timerInterval = 5000;
        private const int backupInterval = 60000;

        public AutoSaveTimer()
        {
            var timer = new DispatcherTimer();

            // The backup counter adds timerInterval per tick.
            timer.Interval = System.TimeSpan.FromMilliseconds(timerInterval);
            timer.Tick += OnTimedEvent;
            timer.Start();
        }

        private static void OnTimedEvent(object source, System.EventArgs e)
        {
            Session.Instance.Persistence.SaveModel(Session.Instance.Model);
            eventControl.RaiseStateEvent(StateCode.ModelSaved);

            backupTime = backupTime + timerInterval;

            // Every 12th tick (60000 / 5000) also writes a backup after the regular save.
            if (backupTime >= backupInterval)
            {
                backupTime = 0;
                Session.Instance.Persistence.BackupModel(Session.Instance.Model);
            }
        }
    }
}
