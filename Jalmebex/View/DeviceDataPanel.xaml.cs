/*
 * Shows and edits the registration data of the connected tonometer, and registers it with the
 * server. State events reach the panel through the shared StateEventControl.StateEvent and are
 * dispatched by state code to the handlers added in the constructor. On connection, a worker
 * thread asks the server whether the device is registered and queues the UI updates on the
 * Dispatcher. Save registers the device and persists the model through Session.Instance. A
 * five-minute timer retries devices whose data was entered but which are still unregistered. All
 * of these paths share Session.Instance.Model, including its RegisterTrialCount failure counter.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Jalmebex.Event;
using Jalmebex.Domain;
using Jalmebex.DomainExt;
using ZenneLix;
using log4net;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace Jalmebex.View
{
    /// <summary>
    /// Interaction logic for DeviceDataPanel.xaml
    /// </summary>
    public partial class DeviceDataPanel : UserControl
    {
        /// <summary>
        /// This member corresponds to <see cref="log4net.ILog"/> object providing logging capabilities for 
        /// this the <see cref="DeviceDataPanel"/> class.
        /// </summary>
        private static readonly log4net.ILog _log =
                    log4net.LogManager.GetLogger(typeof(DeviceDataPanel));

        /// <summary>
        /// This is the number of failed connection attempts after which failures are reported as
        /// ConnectionFailure.
        /// </summary>
        private const int MAX_TRIAL_COUNT = 3;
        /// <summary>
        /// The value is 5 * 1000 * 60 = 300000 milliseconds, which the constructor turns into the
        /// timer interval.
        /// </summary>
        private const int AUTO_REGISTRATION_INTERVAL = 5 * 1000 * 60;  // 5 mins

        /// <summary>
        /// This instance is used only to raise state events; handling comes through the static
        /// StateEventControl.StateEvent.
        /// </summary>
        private StateEventControl eventControl = new StateEventControl();
        /// <summary>
        /// Maps each state code added in the constructor to its handler on this panel.
        /// </summary>
        private StateHandler<StateEventArgs> stateHandler;

        /// <summary>
        /// Periodic retry of registration for devices whose data was saved while the server could
        /// not be reached.
        /// </summary>
        private DispatcherTimer _timerAutoRegistration = new DispatcherTimer();

        #region Constructors
        public DeviceDataPanel()
        {
            InitializeComponent();
            // The handler is built before the codes are added, and the codes are added before the
            // subscription below, so every forwarded event already has its handler table.
            stateHandler = new StateHandler<StateEventArgs>(this);

            stateHandler.Add(StateCode.TonometerConnected, OnTonometerConnected);
            stateHandler.Add(StateCode.TonometerAllMeasurementsLoaded, OnTonometerAllMeasurementsLoaded);
            stateHandler.Add(StateCode.TonometerDisconnected, OnTonometerDisconnected);
            stateHandler.Add(StateCode.TonometerRegistered, OnTonometerRegistered);
            stateHandler.Add(StateCode.TonometerMalfunctioned, OnTonometerMalfunctioned);
            stateHandler.Add(StateCode.TonometerNotRegistered, OnTonometerNotRegistered);
            stateHandler.Add(StateCode.RegistrationCheckFailed, OnRegistrationCheckFailed);

            // Every state event raised anywhere goes to stateHandler.Execute, which picks the
            // handler by code.
            StateEventControl.StateEvent+=
                delegate(object s, StateEventArgs e)
                {
                  stateHandler.Execute(e);
                };

            _timerAutoRegistration.Interval = TimeSpan.FromMilliseconds(AUTO_REGISTRATION_INTERVAL);
            _timerAutoRegistration.Tick += _timerAutoRegistration_Tick;
            // The timer starts with the panel, so the first retry comes one full interval after
            // construction.
            _timerAutoRegistration.Start();
        }
        #endregion

        private void _timerAutoRegistration_Tick(object sender, EventArgs e)
        {
            // A successful RegisterDevice clears IsDummyDescription, so a device is retried on
            // each tick only until one attempt succeeds.
            foreach (var deviceDescription in Session.Instance.Model.DeviceDescriptions)
            {
                if (deviceDescription.RegistrationDataEntered && deviceDescription.IsDummyDescription)
                {
                    RegisterDevice(deviceDescription);
                }
            }
        }

        #region Event handlers
        #region State event handlers
        /// <summary>
        /// Event handler for the <code>TonometerConnectedState</code>.
        /// </summary>
        private void OnTonometerConnected(StateEventArgs args)
        {
            // The server query blocks, so it runs off the UI thread; FillDeviceData sends its UI
            // work back through Dispatcher.BeginInvoke.
            Thread thread = new Thread(FillDeviceData);
            thread.Start();
        }

        private void OnTonometerAllMeasurementsLoaded(StateEventArgs args)
        {
        }
        /// <summary>
        /// Event handler for the <code>TonometerDisconnectedState</code>.
        /// </summary>
        private void OnTonometerDisconnected(StateEventArgs args)
        {
            // The grid is disabled and emptied; with DataContext null, a later TonometerRegistered
            // event leaves the fields as they are.
            DeviceDataGrid.IsEnabled = false;
            DeviceHasBeenRegisteredPanel.Visibility = Visibility.Collapsed;
            OwnerNotShowPanel.Visibility = Visibility.Collapsed;
            ClearDeviceData();
        }

        /// <summary>
        /// Event handler for the save button click.
        /// </summary>
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            // The context is the clone made by EnterRegistration, so the edits reach the model
            // only through the assignment below.
            DeviceDescriptionExt vm = (DeviceDescriptionExt)DeviceDataGrid.DataContext;
            Session.Instance.Model.ConnectedDevice.DeviceDescription = vm.DeviceDescription;
            eventControl.RaiseStateEvent(StateCode.DeviceDataSaved);
            // Registration is tried first, and the entered flag is set whatever the outcome. A
            // failed device stays dummy with its data entered, so the auto-registration timer
            // picks it up later.
            bool success = RegisterDevice(vm.DeviceDescription);
            vm.DeviceDescription.RegistrationDataEntered = true;
            if (Session.Instance.Model.IsTA01Mode)
            {
                // The previous TA01SerialNumber is passed to UpdateDevice before it is overwritten
                // with the saved serial number, so these two lines must keep this order.
                Session.Instance.Model.UpdateDevice(vm.DeviceDescription, Session.Instance.Model.TA01SerialNumber);
                Session.Instance.Model.TA01SerialNumber = vm.DeviceDescription.SerialNumber;
            }
            else
            {
                Session.Instance.Model.UpdateDevice(vm.DeviceDescription);
            }
            // The model is persisted on success and on failure, so entered data and trial counts
            // survive a restart.
            Session.Instance.Persistence.SaveModel(Session.Instance.Model);
            if (success)
            {
                vm.IsEditable = false;
                // Only a successful save without a pro license adds the owner or contact person to
                // the person list.
                if (!Session.Instance.Model.IsProLicense)
                    AddRegistrationAsPerson(vm);
            }
            else
            {
                vm.IsEditable = false;
                // After a failed save both flags are false, so IsNotEditable reads true: Save and
                // Cancel hide, and the Change button shows so the data can be sent again.
                vm.IsNotEditable = false;  // Allow to retry save (for new devices)
            }
            // Raised after the editable flags are settled.
            eventControl.RaiseStateEvent(StateCode.TonometerDataIsShown);

        }

        /// <summary>
        /// Returns true on success and false on a WebException. Other exceptions are not caught
        /// here and reach the caller; in FillDeviceData that is the general catch.
        /// </summary>
        private bool RegisterDevice(Jalmebex.Domain.DeviceDescription deviceDescription)
        {
            try
            {
                Session.Instance.RegistrationManager.RegisterDevice(deviceDescription);
                // A device registered from here is marked as registered locally and no longer
                // dummy, which stops the timer retries.
                deviceDescription.NotRegisteredLocally = false;
                deviceDescription.IsDummyDescription = false;
                eventControl.RaiseStateEvent(StateCode.TonometerRegistered);
                // Success resets the failure counter, so later failures count from zero again.
                Session.Instance.Model.RegisterTrialCount = 0;
                _log.Info("Succesfully registered device.");
                return true;
            }
            catch (WebException ex)
            {
                // A null Response means no reply came back at all, which is read as no connection.
                _log.Info("Device could not be registered: " + (ex.Response == null ? "No connection." : "Unknown web error."));

                // Once the counter reaches MAX_TRIAL_COUNT (3), every later web failure is
                // reported as ConnectionFailure and no longer counted.
                if (Session.Instance.Model.RegisterTrialCount >= MAX_TRIAL_COUNT)
                {
                    eventControl.RaiseStateEvent(StateCode.RegistrationFailed, StateReasonCode.ConnectionFailure);
                }
                else if (ex.Response == null)
                {
                    // Example: with the counter at 0, 1 and 2, three no-reply failures raise it to
                    // 3; after that the first branch applies and the counter stops.
                    if (Session.Instance.Model.RegisterTrialCount <= MAX_TRIAL_COUNT + 1)
                        Session.Instance.Model.RegisterTrialCount++;
                    eventControl.RaiseStateEvent(StateCode.RegistrationFailed, StateReasonCode.ConnectionFailure);
                }
                else
                {
                    // A reply that came back as an error while under the limit is reported as a
                    // general failure, and it is not counted.
                    eventControl.RaiseStateEvent(StateCode.RegistrationFailed, StateReasonCode.General);
                }

                return false;
            }
        }

        /// <summary>
        /// Event handler for the cancel button click.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Rebuilds the context from the model's description and drops the edits made on the
            // clone.
            DeviceDataGrid.DataContext = new DeviceDescriptionExt(Session.Instance.Model.ConnectedDevice.DeviceDescription);
        }
        #endregion
        #endregion

        #region private methods
        private void FillDeviceData()
        {
            // Runs on the worker thread. A description that is no longer dummy skips the server
            // query and is shown as it is.
            DeviceDescription deviceDescription = Session.Instance.Model.ConnectedDevice.DeviceDescription;

            if (deviceDescription.IsDummyDescription)
            {
                try
                {
                    // The query returns a description; one that is no longer dummy means the
                    // server knows the device.
                    deviceDescription = Session.Instance.RegistrationManager.QueryDeviceRegistration(deviceDescription);
                    if (!deviceDescription.IsDummyDescription)
                    {
                        // Queued before SetDeviceDataContext below, so the server description is
                        // stored in the model first and then shown.
                        Dispatcher.BeginInvoke(new SetDeviceDescriptionDelegate(SetDeviceDescription), deviceDescription);
                        Session.Instance.UpdateManager.NotifyDeviceFirmwareEvent(
                            deviceDescription.SerialNumber, deviceDescription.SoftwareVersion, false);
                    }
                    else if (Session.Instance.Model.IsDeviceRegisteredLocally(deviceDescription))
                    {
                        // The server does not know the device but the model has it as registered
                        // locally, so the local data is sent again.
                        bool success = RegisterDevice(Session.Instance.Model.ConnectedDevice.DeviceDescription);
                        // Once sent, the local registration is shown below as it is, not as a
                        // description from the server.
                        if (!success)
                        {
                            // The throw reaches the general catch below; RegisterDevice has
                            // already raised its own failure event.
                            throw new Exception();
                        }
                    }
                    else
                    {
                        eventControl.RaiseStateEvent(StateCode.TonometerNotRegistered);
                    }
                }
                catch (JsonSerializationException)
                {
                    // A reply that cannot be read does not change the failure counter.
                    _log.Info("Cannot check device registration on server: Bad response");
                    if (Session.Instance.Model.RegisterTrialCount > MAX_TRIAL_COUNT)
                    {
                        eventControl.RaiseStateEvent(StateCode.RegistrationFailed, StateReasonCode.ConnectionFailure);
                    }
                    else
                    {
                        // This raises RegistrationFailed without a reason code, unlike the branch
                        // above.
                        eventControl.RaiseStateEvent(StateCode.RegistrationFailed);
                    }
                }
                catch (WebException ex)
                {
                    _log.Info("Cannot check device registration on server: " + (ex.Response == null ? "No connection." : "Unknown web error."));
                    // Only failures with no reply are counted, and only while the counter is at
                    // most MAX_TRIAL_COUNT + 1 (4).
                    if (ex.Response == null && Session.Instance.Model.RegisterTrialCount <= MAX_TRIAL_COUNT + 1)
                    {
                        Session.Instance.Model.RegisterTrialCount++;
                    }

                    // Here the test is strictly greater than, so a fourth failed attempt is needed
                    // before ConnectionFailure is reported. RegisterDevice uses greater than or equal
                    // instead.
                    if (Session.Instance.Model.RegisterTrialCount > MAX_TRIAL_COUNT)
                    {
                        eventControl.RaiseStateEvent(StateCode.RegistrationFailed, StateReasonCode.ConnectionFailure);
                    }
                    else
                    {
                        eventControl.RaiseStateEvent(StateCode.RegistrationCheckFailed);
                    }
                    // Raised after the failure event, so the panel also moves into data entry for
                    // an unregistered device.
                    eventControl.RaiseStateEvent(StateCode.TonometerNotRegistered);
                }
                catch (Exception)
                {
                    _log.Info("Cannot check device registration on server: Unknown reason.");
                    // The counter is read but not changed here; a failed RegisterDevice call may
                    // have raised it already.
                    if (Session.Instance.Model.RegisterTrialCount > MAX_TRIAL_COUNT)
                    {
                        eventControl.RaiseStateEvent(StateCode.RegistrationFailed, StateReasonCode.ConnectionFailure);
                    }
                    else
                    {
                        eventControl.RaiseStateEvent(StateCode.RegistrationCheckFailed);
                    }
                    eventControl.RaiseStateEvent(StateCode.TonometerNotRegistered);
                }

            }
            // Runs on every path, including after a caught exception, so the grid always ends up
            // with whatever description this method holds.
            Dispatcher.BeginInvoke(new SetDeviceDescriptionDelegate(SetDeviceDataContext), deviceDescription);

            // A registered device whose software version is known can be offered an update.
            if (!deviceDescription.IsDummyDescription && !String.IsNullOrEmpty(deviceDescription.SoftwareVersion))
            {
                // This event is raised from the worker thread, unlike the UI updates above.
                eventControl.RaiseStateEvent(StateCode.TonometerReadyForUpdate);
            }
        }

        /// <summary>
        /// Lets Dispatcher.BeginInvoke take the two UI methods below with their description
        /// argument.
        /// </summary>
        private delegate void SetDeviceDescriptionDelegate(DeviceDescription deviceDescription);

        private void SetDeviceDescription(DeviceDescription deviceDescription)
        {
            // Marking a server description as not registered locally makes SetDeviceDataContext
            // and OnTonometerRegistered lock its fields.
            deviceDescription.NotRegisteredLocally = true;
            Session.Instance.Model.UpdateDevice(deviceDescription);
            Session.Instance.Model.ConnectedDevice.DeviceDescription = deviceDescription;
            DeviceDataGrid.DataContext = new DeviceDescriptionExt(deviceDescription);
            // Raised after the context is set, so OnTonometerRegistered finds a description and
            // applies its lock rule.
            eventControl.RaiseStateEvent(StateCode.TonometerRegistered);
        }

        private void SetDeviceDataContext(DeviceDescription deviceDescription)
        {
            // Replaces any context set earlier, including the one from SetDeviceDescription.
            DeviceDataGrid.DataContext = new DeviceDescriptionExt(deviceDescription);
            DeviceHasBeenRegisteredPanel.Visibility = Visibility.Visible;
            OwnerNotShowPanel.Visibility = Visibility.Visible;
            if (!DeviceDataGrid.IsEnabled)
            {
                DeviceDataGrid.IsEnabled = true;
            }
            // The fields are locked for a registered device without a pro license, or for any
            // description that came from the server. The first test reads the model's connected
            // description, not the argument. In all other cases IsNotEditable keeps whatever value
            // DeviceDescriptionExt gives it.
            if ((!Session.Instance.Model.IsProLicense
                    && !Session.Instance.Model.ConnectedDevice.DeviceDescription.IsDummyDescription)
                || (DeviceDataGrid.DataContext as DeviceDescriptionExt).NotRegisteredLocally)
            {
                (DeviceDataGrid.DataContext as DeviceDescriptionExt).IsNotEditable = true;
            }
        }

        private void ClearDeviceData()
        {
            DeviceDataGrid.DataContext = null;
        }

        private void OnTonometerRegistered(StateEventArgs e)
        {
            // Before a description is shown there is nothing to lock; SetDeviceDataContext locks
            // the fields once it is set.
            if (DeviceDataGrid.DataContext == null)
                return;
            // Only a pro license with a locally registered description stays editable; for
            // example, a server description (NotRegisteredLocally true) is locked even with a pro
            // license.
            if (Session.Instance.Model.IsProLicense
                  && !(DeviceDataGrid.DataContext as DeviceDescriptionExt).NotRegisteredLocally)
            {
                (DeviceDataGrid.DataContext as DeviceDescriptionExt).IsNotEditable = false;
            }
            else
            {
                (DeviceDataGrid.DataContext as DeviceDescriptionExt).IsNotEditable = true;
            }
        }

        private void OnRegistrationCheckFailed(StateEventArgs e)
        {
            // A clone is shown read-only, so nothing in the model can change until the check
            // succeeds.
            DeviceDescriptionExt description = new DeviceDescriptionExt(
                (DeviceDescription)Session.Instance.Model.ConnectedDevice.DeviceDescription.Clone());
            DeviceDataGrid.DataContext = description;
            description.IsNotEditable = true;
        }

        private void OnChangeButtonClick(object sender, RoutedEventArgs e)
        {
            // Switches the current description into an editable copy.
            EnterRegistration();
        }

        private void OnTonometerNotRegistered(StateEventArgs e)
        {
            // The grid may have been disabled by a disconnect or malfunction, so it is enabled
            // again before data entry.
            DeviceDataGrid.IsEnabled = true;
            EnterRegistration();
        }

        private void OnTonometerMalfunctioned(StateEventArgs e)
        {
            // The data stays on screen but cannot be edited.
            DeviceDataGrid.IsEnabled = false;
        }

        protected void EnterRegistration()
        {
            // Editing a clone keeps the model's description unchanged until Save copies it back,
            // and lets Cancel restore it.
            DeviceDescriptionExt description = new DeviceDescriptionExt(
                                (DeviceDescription)Session.Instance.Model.ConnectedDevice.DeviceDescription.Clone());
            DeviceDataGrid.DataContext = description;
            // Both flags are set explicitly, so any lock from an earlier context is cleared.
            description.IsNotEditable = false;
            description.IsEditable = true;
        }

        protected void AddRegistrationAsPerson(DeviceDescriptionExt deviceDescription)
        {
            // Example: with MaximumNumberOfPersons 5 and five persons already stored, nothing is
            // added and no event is raised.
            if (Session.Instance.Model.Persons.Count() < Session.Instance.Model.MaximumNumberOfPersons)
            {
                Person person = new Person();
                person.Id = Session.Instance.Model.GetNextId();
                // For a corporation the contact person is used as the name; otherwise the owner is
                // used.
                person.Name = (deviceDescription.IsCorporation) ? deviceDescription.ContactPersonName : deviceDescription.OwnerName;
                person.Telephone = deviceDescription.Telephone;
                Session.Instance.Model.UpdatePerson(person);
                // The new person's id goes with the event.
                eventControl.RaiseStateEvent(StateCode.NewPatientAdded, person.Id);
            }
        }
        #endregion
    }
}
