/*
 * A debug panel that imitates a tonometer without a real connection. Its buttons raise the connect
 * and disconnect state events and fill a local list with random measurements. They can also hand
 * that list to the session model or clear it. Connecting installs a sample device description and
 * a DummyTonometerDevice in the session. Disconnecting clears the list and the model's
 * measurements. The enabled states steer the clicks through connect, then load, then copy or
 * remove, then disconnect.
 */
using Jalmebex.Domain;
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.Tonometer;
using Jalmebex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalmebex.DebugUtil {
public partial class TonometerDebugPanel : UserControl
{
    /// <summary>
    /// Starts three days back, and AddMeasurement only moves it forward, so generated dates run
    /// ahead from here.
    /// </summary>
    DateTime Date = DateTime.Now.AddDays(-3);
	Random Random = new Random();

    StateEventControl eventControl = new StateEventControl(); // Fires events
    List<TonometerMeasurement> measurements = new List<TonometerMeasurement>();
    /// <summary>
    /// Flips after each added measurement, so eyes alternate right, left, right. The date only
    /// moves on right-eye turns, so each right/left pair shares a timestamp.
    /// </summary>
    bool rightEye = true;

    public TonometerDebugPanel() {
        InitializeComponent();
    }

    private void OnConnectedButtonClick(object sender, RoutedEventArgs e) 
    {
        eventControl.RaiseStateEvent(StateCode.TonometerConnected);
        // Drops measurements generated in an earlier session before the new sample device is
        // installed.
        measurements.Clear();
        SetDummyDeviceData();
        ConnectedButton.IsEnabled = false;
        DisconnectedButton.IsEnabled = true;
        MeasurementLoadedButton.IsEnabled = true;
        HunderedMeasurementLoadedButton.IsEnabled = true;
        AllMeasurementsLoadedButton.IsEnabled = true;
    }

    private void OnDisconnectedButtonClick(object sender, RoutedEventArgs e) 
    {
        eventControl.RaiseStateEvent(StateCode.TonometerDisconnected);
        ConnectedButton.IsEnabled = true;
        DisconnectedButton.IsEnabled = false;
        MeasurementLoadedButton.IsEnabled = false;
        AllMeasurementsLoadedButton.IsEnabled = false;
        HunderedMeasurementLoadedButton.IsEnabled = false;
        RemoveMeasurementsButton.IsEnabled = false;
        Clear();
    }

    private void OnMeasurementLoadedButtonClick(object sender, RoutedEventArgs e) 
    {
        AddMeasurements(1);
    }

    private void OnHunderedMeasurementLoadedButtonClick(object sender, RoutedEventArgs e) 
    {
        AddMeasurements(100);
    }

    private void AddMeasurements(int count) 
    {
        RemoveMeasurementsButton.IsEnabled = true;
        // Each AddMeasurement raises its own loaded event, so the hundred button raises a hundred
        // events.
        Enumerable.Range(0, count).ToList().ForEach(i => AddMeasurement());
    }

    private void OnAllMeasurementsLoadedButtonClick(object sender, RoutedEventArgs e) 
    {
		RemoveMeasurementsButton.IsEnabled = true;
        // Assigns the same list instance, so later additions or a Clear on measurements also
        // change what the model holds, until Clear sets it to null.
        Session.Instance.Model.ConnectedDevice.Measurements = measurements;
        eventControl.RaiseStateEvent(StateCode.TonometerMeasurementsCopiedDebug); 
    }

    private void OnRemoveMeasurementsButtonClick(object sender, RoutedEventArgs e) 
    {
        RemoveMeasurementsButton.IsEnabled = false;
        Clear();
    }

    private void AddMeasurement() 
    {
        var id = Session.Instance.Model.GetNextId();
        if (rightEye) {
            // Count is read before the new item is added, and right-eye turns fall on even counts.
            // Counts 0, 6 and 12 therefore add a day, while counts 2 and 4 add two hours.
            Date = measurements.Count % 6 == 0 ?
                Date.AddDays(1) : Date.AddHours(2);
        }
        // The upper bound is exclusive, so the pressure is 0..49 and the level is 1..4.
        int eyePressure = Random.Next(0, 50);
        int level = Random.Next(1, 5);
		Eye eye = rightEye ? Eye.Right : Eye.Left;
		// Next(1,3) returns 1 or 2, so each attitude comes up about half the time.
		DeviceAttitude attitude = Random.Next(1,3) == 1 ? DeviceAttitude.Lence : DeviceAttitude.Button;
        measurements.Add(new TonometerMeasurement(id, Date, eye, eyePressure, level, attitude));
        UpdateButtonTexts();
        rightEye = !rightEye;
        eventControl.RaiseStateEvent(StateCode.TonometerMeasurementsLoadedDebug);
    }

    /// <summary>
    /// Empties the local list and removes the measurements from the model's connected device. The
    /// device itself stays set.
    /// </summary>
    private void Clear() 
    {
        measurements.Clear();
        UpdateButtonTexts();
        Session.Instance.Model.ConnectedDevice.Measurements = null;
    }

    private void UpdateButtonTexts() 
    {
        AllMeasurementsLoadedButton.Content = string.Format("All Measurements Loaded ({0})", measurements.Count);
        RemoveMeasurementsButton.Content = string.Format("Remove Measurements ({0})", measurements.Count);
    }

    void SetDummyDeviceData() {

        // Replaces the model's connected device with fixed sample data. After that, the session
        // device is swapped for a DummyTonometerDevice.
        ConnectedDevice device = new ConnectedDevice();
        device.DeviceDescription = new DeviceDescription {
            SerialNumber="1001BB001",
            DeviceType = DeviceType.JalmebexHome, 
            OwnerName = "Sample Optics Ltd",
            ContactPersonName = "Erika Sample",
            SoftwareVersion = "1.0",
            Telephone = "555-0100",
            Email = "erika.sample@optics.example",
            Address = "Example Street 1, 00000 Sampletown",
            Country = "Finland",
            PurchaseDate = new DateTime(2010, 2, 1),
            RetailerName = "Good Eyes Inc."
        };
        Session.Instance.Model.ConnectedDevice = device;

		Session.Instance.Device = new DummyTonometerDevice();
    }
}
}
