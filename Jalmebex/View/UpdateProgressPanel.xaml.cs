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
    /// Interaction logic for UpdateProgressPanel.xaml
    /// </summary>
    public partial class UpdateProgressPanel : MaskPanel
    {
        private DateTime startTime;
        private UpdatePackage updatePackage;

        private Localizer localizer = new Localizer();
        private StateEventControl eventControl = new StateEventControl();
        private static readonly ILog _log = LogManager.GetLogger(typeof(UpdateProgressPanel));

        public UpdateProgressPanel()
        {
            _log.Debug("UpdateProgressPanel ctor");
            InitializeComponent();
        }

        /// <summary>
        /// The download runs on a new thread, and startTime marks when it began.
        /// </summary>
        public void UpdateDevice(UpdatePackage updatePackage)
        {
            _log.Debug("UpdateDevice");
            this.updatePackage = updatePackage;
            Thread thread = new Thread(UpdateDeviceWorker);
            startTime = DateTime.Now;
            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. Any exception is turned into JalmebexUpdateDownloadFailed
        /// instead of escaping the thread, so callers learn the outcome only from state events.
        /// </summary>
        public void UpdateDeviceWorker()
        {
            _log.Debug("UpdateDeviceWorker");
            try
            {
                String fileImagePath = Session.Instance.UpdateManager.DownloadLinkUpdate(updatePackage);
                // The downloaded image path travels with the JalmebexUpdateDownloaded event.
                eventControl.RaiseStateEvent(StateCode.JalmebexUpdateDownloaded, fileImagePath);
            }
            catch (Exception)
            {
                eventControl.RaiseStateEvent(StateCode.JalmebexUpdateDownloadFailed);
            }
        }
    }
}
