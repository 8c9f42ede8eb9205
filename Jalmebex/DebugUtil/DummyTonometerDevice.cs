/*
 * Answers the tonometer interface from Session.Instance.Model.ConnectedDevice instead of hardware.
 * Type, serial number, version and measurements are read from that device, the clock is the PC's,
 * and every other call does nothing.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Domain;
using Jalmebex.Tonometer;
using ZenneLix;

namespace Jalmebex.DebugUtil
{
    /// <summary>
    /// The debug panel's device: it answers from the connected device the panel installed and
    /// changes nothing but that.
    /// </summary>
    public class DummyTonometerDevice : ITonometerDevice
    {
        /// <summary>
        /// Read afresh on each call, so answers follow whatever device the model holds now; a null
        /// model or device makes every getter throw.
        /// </summary>
        private static ConnectedDevice Connected { get { return Session.Instance.Model.ConnectedDevice; } }

        public void StartListeners() { }

        public DeviceType GetDeviceType() { return Connected.DeviceDescription.DeviceType; }

        public string GetSerialNumber() { return Connected.DeviceDescription.SerialNumber; }

        public string GetSoftwareVersion() { return Connected.DeviceDescription.SoftwareVersion; }

        /// <summary>
        /// Returns the PC's local time; SetDeviceDateTime ignores its argument, so a set value
        /// never reads back.
        /// </summary>
        public DateTime GetDeviceDateTime() { return DateTime.Now; }

        public void SetDeviceDateTime(DateTime newDateTime) { }

        public List<TonometerMeasurement> GetMeasurements()
        {
            // Never returns null: a device with no list gives a new empty list, otherwise the
            // model's own list itself.
            return Connected.AllMeasurements ?? new List<TonometerMeasurement>();
        }

        public void ClearMeasurements()
        {
            // Both lists are cleared, so a following GetMeasurements gives an empty list.
            Connected.AllMeasurements = null;
            Connected.Measurements = null;
        }

        public void UpdateDeviceSoftware(string softwareData) { }

        public void AddDeviceListener(TonometerListener listener) { }

        public void RemoveDeviceListener(TonometerListener listener) { }

        public void Dispose() { }
    }
}
