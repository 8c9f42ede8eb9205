/*
 * Mask panel that runs a device software update on a background thread. The thread downloads the
 * package, reads the device serial, installs the image, reports success, and raises
 * TonometerUpdateCompleted; any exception raises TonometerUpdateFailed instead. Progress events
 * from the static ProgressUpdateEventControl are subscribed in the constructor, update the
 * progress bar and a remaining-time label on the UI thread, and are unsubscribed when the worker
 * ends.
 */
using Jalmebex.Event;
using ZenneLix;
using log4net;
using System;
using System.Windows.Controls;
using Jalmebex.Util;
using System.Threading;
using Jalmebex.DomainExt;
using System.Windows;

namespace Jalmebex.View
{
    /// <summary>
    /// Interaction logic for DeviceUpdateProgressPanel.xaml
    /// </summary>
    public partial class DeviceUpdateProgressPanel : MaskPanel
    {
        private DateTime startTime;
        private UpdatePackage updatePackage;

        private Localizer localizer = new Localizer();
        private StateEventControl eventControl = new StateEventControl();

        public DeviceUpdateProgressPanel()
        {
            InitializeComponent();
            ProgressUpdateEventControl.ProgressUpdateEvent += new ProgressUpdateEventHandler<ProgressUpdateEventArgs>(OnProgressUpdate); 
        }

        public void UpdateDevice(UpdatePackage updatePackage)
        {
            this.updatePackage = updatePackage;
            Thread thread = new Thread(UpdateDeviceWorker);
            // Set before the thread starts, so every progress estimate measures from this moment.
            startTime = DateTime.Now;
            thread.Start();
        }

        public void UpdateDeviceWorker()
        {
            try
            {
                String fileImagePath = Session.Instance.UpdateManager.DownloadUpdate(updatePackage);
                // The serial is read before the software is replaced, and the success report sends
                // that serial.
                String serial = Session.Instance.TonometerManager.Device.GetSerialNumber();
                Session.Instance.TonometerManager.Device.UpdateDeviceSoftware(fileImagePath);
                // Reached only when every earlier step returns; on an exception, no firmware event
                // is sent.
                Session.Instance.UpdateManager.NotifyDeviceFirmwareEvent(serial, updatePackage.Version, true);
                eventControl.RaiseStateEvent(StateCode.TonometerUpdateCompleted);
            }
            catch (Exception)
            {
                eventControl.RaiseStateEvent(StateCode.TonometerUpdateFailed);
            }
            finally
            {
                // The update is over, so the static progress event no longer holds this panel.
                ProgressUpdateEventControl.ProgressUpdateEvent -= OnProgressUpdate;
            }
        }

        void OnProgressUpdate(object sender, ProgressUpdateEventArgs args)
        {
            // Progress is raised on the update worker thread; the bar belongs to the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnProgressUpdate(sender, args)));
                return;
            }
            DeviceUpdateProgressBar.Value = args.Percentage;
            if (args.Percentage > 0)
            {
                // Estimates the total duration as elapsed seconds times 100 divided by the
                // percentage, using whole numbers. For example, 90 s at 30% gives 300 s.
                int leftAboutInSeconds = ((int)(DateTime.Now - startTime).TotalSeconds * 100 / args.Percentage);
                // Remaining time is start plus the estimated total minus now: 300 − 90 = 210 s,
                // and 210 / 60 = 3 minutes. The floor of 1 keeps the label from showing 0 near the
                // end.
                int leftAboutInMinutes = Math.Max(1, (int)((startTime + new TimeSpan(0, 0, leftAboutInSeconds)) - DateTime.Now).TotalSeconds / 60);
                LeftAboutLabel.Content = localizer["leftAbout"] + " " + leftAboutInMinutes.ToString() + " " + localizer["minuteAbbreviation"];
            }
        }
    }
}
