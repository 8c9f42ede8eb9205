/*
 * Device panel that reacts to application state events by toggling its panels. The constructor
 * maps state codes to handlers and subscribes to the static StateEventControl.StateEvent,
 * forwarding every event to the StateHandler for dispatch. Connection and registration codes show
 * the measurements panel, and the modify codes swap between the view and modify panels.
 */
using System.Windows;
using System.Windows.Controls;
using ZenneLix;
using Jalmebex.Domain;
using Jalmebex.Event;

namespace Jalmebex.View
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        StateEventControl eventControl = new StateEventControl();
        StateHandler<StateEventArgs> stateHandler;

        public DeviceView()
        {
            InitializeComponent();

            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add<StateEventArgs>(StateCode.ShowDeviceDataModifyPanel, OnShowDeviceDataModifyPanel);
            stateHandler.Add<StateEventArgs>(StateCode.HideDeviceDataModifyPanel, OnHideDeviceDataModifyPanel);
            stateHandler.Add<StateEventArgs>(StateCode.TonometerNotRegistered, OnTonometerNotRegistered);
            stateHandler.Add<StateEventArgs>(StateCode.TonometerConnected, OnTonometerConnected);
            // DeviceDataSaved is handled like a local registration and shows the measurements
            // panel.
            stateHandler.Add<StateEventArgs>(StateCode.DeviceDataSaved, OnTonometerRegisteredLocally);
            stateHandler.Add<StateEventArgs>(StateCode.TonometerRegistered, OnTonometerRegistered);

            // Because the event is static, this view receives state events raised anywhere, not
            // only ones tied to this instance.
            StateEventControl.StateEvent += (s, e) =>
            {
                stateHandler.Execute(e);
            };
        }

        private void OnTonometerNotRegistered(StateEventArgs e)
        {
            var description = Session.Instance.Model.ConnectedDevice.DeviceDescription;
            // The panel is hidden only when the device is unregistered locally or lacks entered
            // registration data; otherwise its visibility is left as it was.
            if (description.NotRegisteredLocally || !description.RegistrationDataEntered)
            {
                this.DeviceMeasurementsPanel.Visibility = Visibility.Hidden;
            }
        }

        private void OnTonometerConnected(StateEventArgs e)
        {
            this.DeviceMeasurementsPanel.Visibility = Visibility.Visible;
        }

        private void OnTonometerRegisteredLocally(StateEventArgs e)
        {
            this.DeviceMeasurementsPanel.Visibility = Visibility.Visible;
        }

        private void OnTonometerRegistered(StateEventArgs e)
        {
            this.DeviceMeasurementsPanel.Visibility = Visibility.Visible;
        }

        private void OnShowDeviceDataModifyPanel(StateEventArgs args)
        {
            // The edit form is bound to the connected device's description before it is shown, so
            // its bindings work on that description object.
            this.DeviceDataModifyPanel.DeviceDataModify.DataContext = Session.Instance.Model.ConnectedDevice.DeviceDescription;
            this.ViewPanel.Visibility = Visibility.Hidden;
            this.ModifyPanel.Visibility = Visibility.Visible;
        }

        private void OnHideDeviceDataModifyPanel(StateEventArgs args)
        {
            // Reverses the swap from OnShowDeviceDataModifyPanel; the edit form's DataContext is
            // left set.
            this.ViewPanel.Visibility = Visibility.Visible;
            this.ModifyPanel.Visibility = Visibility.Hidden;
        }
    }
}
