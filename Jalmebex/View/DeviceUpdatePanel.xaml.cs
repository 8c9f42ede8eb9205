/*
 * Offers a software update for the connected tonometer, driven by state events. When the device
 * reports it is ready for update, the panel queries the update manager, skips versions the user
 * chose to ignore, downloads the release notes and shows itself. Starting the update opens a
 * progress mask that runs it. Completion, failure and disconnection arrive as further state events
 * that switch the labels and hide the mask. updateDone carries one finished update over to the
 * next ready event, so the completed label stays visible then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Event;
using DalvaTix;
using ZenneLix;
using Jalmebex.Util;
using Jalmebex.Domain;
namespace Jalmebex.View
{
    public partial class DeviceUpdatePanel : UserControl
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(DeviceUpdatePanel));

        private Localizer localizer = new Localizer();                
        private StateEventControl eventControl = new StateEventControl();
        /// <summary>
        /// Maps state codes to the handlers below; the constructor feeds it from the static
        /// StateEvent.
        /// </summary>
        private StateHandler<StateEventArgs> stateHandler;
        private UpdatePackage deviceUpdatePackage;
        /// <summary>
        /// Set on completion, read and reset by the next ready event.
        /// </summary>
        private bool updateDone;
        private string releaseNotes;

        public DeviceUpdatePanel()
        {
            InitializeComponent();

            UpdatePanel.Visibility = Visibility.Collapsed;
            
            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add(StateCode.TonometerReadyForUpdate, OnTonometerReadyForUpdate);
            stateHandler.Add(StateCode.TonometerDisconnected, OnTonometerDisconnected);            
            stateHandler.Add(StateCode.TonometerUpdateCompleted, OnTonometerUpdateCompleted);
            stateHandler.Add(StateCode.TonometerUpdateFailed, OnTonometerUpdateFailed);

            // Sends every state event from StateEventControl into stateHandler, so the four codes
            // registered above reach their handlers.
            StateEventControl.StateEvent += delegate(object s, StateEventArgs e) { stateHandler.Execute(e); };                                  
        }

        private void OnStartDeviceUpdateButtonClick(object sender, RoutedEventArgs args)
        {
            _log.Debug("OnStartDeviceUpdateButtonClick");

            MaskPanel maskPanel = new DeviceUpdateProgressPanel();
            // The label text is built before the update starts because it must name the version
            // being installed now; the next ready event replaces deviceUpdatePackage.
            UpdateCompletedLabel.Content = localizer["deviceUpdateCompleted"] + " " + localizer["versionAbbreviation"] + deviceUpdatePackage.Version + ".";
            // The callback lets the mask panel start the update itself; TonometerUpdateCompleted
            // or TonometerUpdateFailed reports the outcome.
            RaiseEvent(new ShowMaskEventArgs(maskPanel, delegate() { ((DeviceUpdateProgressPanel)maskPanel).UpdateDevice(deviceUpdatePackage); }));
        }

        private void OnTonometerReadyForUpdate(StateEventArgs args)
        {
            _log.Debug("OnTonometerReadyForUpdate");
            
            UpdateFailedLabel.Visibility = Visibility.Collapsed;
            // updateDone is read before it is reset, so a just-finished update keeps its label
            // when the device reports ready again.
            UpdateCompletedLabel.Visibility = updateDone ? Visibility.Visible : Visibility.Collapsed;
            
            updateDone = false;
            // Cleared first, so a failed query leaves no old package for the buttons to use.
            deviceUpdatePackage = null;

            try
            {                
                DeviceDescription description = Session.Instance.Model.ConnectedDevice.DeviceDescription;               
                deviceUpdatePackage = Session.Instance.UpdateManager.QueryDeviceUpdate(description.DeviceType, description.SoftwareVersion, description.SerialNumber);
                
                // A null package means no update is available; an ignored version also keeps the
                // panel hidden.
                if (deviceUpdatePackage != null && !Session.Instance.Model.IsDeviceUpdateVersionsIgnored(deviceUpdatePackage.Version))
                {
                    releaseNotes = Session.Instance.UpdateManager.DownloadDeviceUpdateReleaseNotes(deviceUpdatePackage);
                    DeviceSoftwareAvailableText.Text = localizer["newDeviceSoftwareAvailable"] + " (" + localizer["versionAbbreviation"] + deviceUpdatePackage.Version + ")";
                    UpdatePanel.Visibility = Visibility.Visible;
                    // The release notes button is disabled when no notes came back.
                    ReleaseNotes.IsEnabled = !string.IsNullOrEmpty(releaseNotes);                    
                }
            }
            catch (System.Net.WebException webException)
            {                
                // No Internet connection or inaccesible server
                RaiseEvent(new JalmebexEventArgs(MaskEventControl.HideMaskEvent));
            }
            catch (Exception ex)
            {
                // Any other error is raised as an update failure, which this panel's own
                // OnTonometerUpdateFailed then shows.
                eventControl.RaiseStateEvent(StateCode.TonometerUpdateFailed);
                RaiseEvent(new JalmebexEventArgs(MaskEventControl.HideMaskEvent));
            }
        }

        private void OnTonometerDisconnected(StateEventArgs args)
        {
            UpdateFailedLabel.Visibility = Visibility.Collapsed;
            UpdateCompletedLabel.Visibility = Visibility.Collapsed;
            UpdatePanel.Visibility = Visibility.Collapsed;         
        }

        private void OnTonometerUpdateFailed(StateEventArgs args)
        {
            UpdateFailedLabel.Visibility = Visibility.Visible;
            RaiseEvent(new JalmebexEventArgs(MaskEventControl.HideMaskEvent));
        }

        private void OnTonometerUpdateCompleted(StateEventArgs args)
        {
            UpdatePanel.Visibility = Visibility.Collapsed;
            UpdateCompletedLabel.Visibility = Visibility.Visible;
            updateDone = true;
            RaiseEvent(new JalmebexEventArgs(MaskEventControl.HideMaskEvent));                        
        }

        private void ReleaseNotes_Click(object sender, RoutedEventArgs e)
        {
            UpdateReleaseNotes releaseNotesPanel = new UpdateReleaseNotes(releaseNotes);
            releaseNotesPanel.ShowDialog();
        }

        private void OmitUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Records the version so IsDeviceUpdateVersionsIgnored filters it out on later ready
            // events.
            Session.Instance.Model.AddIgnoredDeviceUpdateVersions(deviceUpdatePackage.Version);
            UpdatePanel.Visibility = Visibility.Collapsed;
        }

    }
}
