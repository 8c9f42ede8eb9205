/*
 * Checks in the background for a newer version of the application itself and shows a panel
 * offering it if it is not ignored. The constructor starts a thread that queries the update
 * manager and downloads the release notes, then returns to the UI thread through the dispatcher to
 * fill the panel. Starting the update opens a progress mask. A downloaded installer is launched
 * and the application shuts down, while a failure shows an error text. Network errors during the
 * check are caught, so the panel just stays hidden.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Event;
using DalvaTix;
using ZenneLix;
using Jalmebex.Util;

namespace Jalmebex.View
{
    /// <summary>
    /// Interaction logic for UpdatePanel.xaml
    /// </summary>
    public partial class UpdatePanel : UserControl
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(UpdatePanel));

        private Localizer localizer = new Localizer();
        /// <summary>
        /// Written by the download thread and read on the UI thread only after BeginInvoke has
        /// scheduled ShowUpdatePanel.
        /// </summary>
        private UpdatePackage updatePackage;
        private string releaseNotes;
        private StateHandler<StateEventArgs> stateHandler;

        public UpdatePanel()
        {
            InitializeComponent();

            UpdateStackPanel.Visibility = Visibility.Collapsed;

            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add(StateCode.JalmebexUpdateDownloaded, OnLinkUpdateDownloaded);
            stateHandler.Add(StateCode.JalmebexUpdateDownloadFailed, OnLinkUpdateDownloadFailed);

            // Sends each state event into stateHandler, so the two download codes reach the
            // handlers below.
            StateEventControl.StateEvent += delegate(object s, StateEventArgs e) { stateHandler.Execute(e); };

            // The network query runs on its own thread, so the constructor returns without waiting
            // for the server.
            Thread downloadThread = new Thread(DownloadUpdatePackage);
            downloadThread.Start();
        }

        private void DownloadUpdatePackage()
        {
                _log.Debug("DownloadUpdatePackage");

            // A WebException or NullReferenceException ends the check quietly and leaves the panel
            // hidden.
            try
            {                
                updatePackage = Session.Instance.UpdateManager.QueryLinkUpdate(LinkVersion.VersionFull, localizer.Locale);

                if (updatePackage != null && !Session.Instance.Model.IsLinkUpdateVersionsIgnored(updatePackage.Version))
                {
                    releaseNotes = Session.Instance.UpdateManager.DownloadLinkUpdateReleaseNotes(updatePackage);
                    // Controls may only be changed on their own thread, so the panel is filled
                    // through the dispatcher.
                    Dispatcher.BeginInvoke((ShowUpdatePanelDelegate)ShowUpdatePanel);
                }
            }
            catch (System.Net.WebException)
            {
                // No Internet connection or inaccesible server
            }
            catch (NullReferenceException)
            {
                // Invalid network address
            }
        }

        private delegate void ShowUpdatePanelDelegate();

        private void ShowUpdatePanel()
        {
           _log.Debug("ShowUpdatePanel");

            // Null or empty release notes disable the button.
            if (string.IsNullOrEmpty(releaseNotes))
            {
                ReleaseNotes.IsEnabled = false;
            }

            UpdateAvailableText.Text = localizer["updateAvailable"] + "(" + localizer["versionAbbreviation"] + updatePackage.Version + ")";
            UpdateStackPanel.Visibility = Visibility.Visible;   
        }

        private void OnStartUpdateButtonClick(object sender, RoutedEventArgs args)
        {
                        _log.Debug("OnStartUpdateButtonClick");

            MaskPanel maskPanel = new UpdateProgressPanel();
            // The mask panel starts the update through this callback; the result comes back as the
            // JalmebexUpdateDownloaded or JalmebexUpdateDownloadFailed state.
            RaiseEvent(new ShowMaskEventArgs(maskPanel, delegate() { ((UpdateProgressPanel)maskPanel).UpdateDevice(updatePackage); }));
        }    

        private void OnLinkUpdateDownloaded(StateEventArgs args)
        {
            _log.Debug("OnLinkUpdateDownloaded");

            // The mask is hidden first, whatever the outcome, including the failure path below.
            RaiseEvent(new JalmebexEventArgs(MaskEventControl.HideMaskEvent));

            // A missing installer file name is treated the same as a failed download.
            if (string.IsNullOrEmpty(args.Filename))
            {
                OnLinkUpdateDownloadFailed(new StateEventArgs(StateCode.JalmebexUpdateDownloadFailed));
                return;
            }

            Process linkUpdateProcess = new Process();
            linkUpdateProcess.StartInfo.FileName = args.Filename;

            try
            {
                // Shutdown runs only when the installer process starts; if Start throws
                // Win32Exception the application stays open with the mask already hidden.
                linkUpdateProcess.Start();
                System.Windows.Application.Current.Shutdown();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Cancel ('Tietoturvahälytys' window) to Ilink update installation causes Win32Exception (will be reported if cancel happens to Jalmebex update installation also)
            }
        }       

        private void OnLinkUpdateDownloadFailed(StateEventArgs args)
        {
            _log.Debug("OnLinkUpdateDownloadFailed");

            UpdateFailedText.Visibility = Visibility.Visible;
            RaiseEvent(new JalmebexEventArgs(MaskEventControl.HideMaskEvent));
        }

        private void ReleaseNotes_Click(object sender, RoutedEventArgs e)  
        {
            UpdateReleaseNotes releaseNotesPanel = new UpdateReleaseNotes(releaseNotes);
            releaseNotesPanel.ShowDialog();
        }

        private void OmitUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Stores the version so IsLinkUpdateVersionsIgnored filters it out on the next check.
            Session.Instance.Model.AddIgnoredLinkUpdateVersions(updatePackage.Version);
            UpdateStackPanel.Visibility = Visibility.Collapsed;
        }
    }
}
