/*
 * User control for editing the description of the connected device. State events show the panel,
 * binding an editable wrapper of the description, and hide it, clearing that binding. On save, the
 * device is added to the model's device list if its serial number is new. The panel is then hidden
 * and the description is sent to the registration server.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.Domain;
using Jalmebex.Config;
using Jalmebex.DomainExt;

namespace Jalmebex.View
{
    public partial class DeviceDataModifyPanel : UserControl
    {
        /// <summary>
        /// Maps state codes to this panel's show and hide handlers.
        /// </summary>
        StateHandler<StateEventArgs> stateHandler;
        private StateEventControl eventControl = new StateEventControl();

        public DeviceDataModifyPanel()
        {
            InitializeComponent();
            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add(StateCode.ShowDeviceDataModifyPanel, OnShowDeviceDataModifyPanel);
            stateHandler.Add(StateCode.HideDeviceDataModifyPanel, OnHideDeviceDataModifyPanel);
            // The subscription is to a static event, so every state event raised anywhere is
            // passed to stateHandler, which picks the handler by its code.
            StateEventControl.StateEvent += (s, e) => stateHandler.Execute(e);
        }

        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            var deviceList = Session.Instance.Model.DeviceDescriptions;
            DeviceDescription device = Session.Instance.Model.ConnectedDevice.DeviceDescription;
            // Duplicates are detected by serial number only. A device whose serial number is
            // already in the list is not added a second time.
            if (deviceList.Exists(d => d.SerialNumber == device.SerialNumber) == false)
            {
                deviceList.Add(device);
            }
            eventControl.RaiseStateEvent(StateCode.HideDeviceDataModifyPanel);
            DoRegister(device);
        }

        private static void DoRegister(DeviceDescription registrationData)
        {
            // A new request object is built for each save, carrying the configured registration
            // URL and the device description.
            String registrationUrl = Urls.RegisterDeviceOnRegisterServer;
            HTTPRegistrationRequest request = new HTTPRegistrationRequest() { Url = registrationUrl, RegistrationData = registrationData };
            request.DoRegister();
        }

        void OnShowDeviceDataModifyPanel(StateEventArgs args)
        {
            // A new wrapper is made on each show, so the editor binds to the description of the
            // device connected at that moment.
            DeviceDataModify.DataContext = new DeviceDescriptionExt(Session.Instance.Model.ConnectedDevice.DeviceDescription);
        }

        void OnHideDeviceDataModifyPanel(StateEventArgs args)
        {
            // Clearing the DataContext unbinds the editor fields while the panel is hidden.
            DeviceDataModify.DataContext = null;
        }
    }
}
