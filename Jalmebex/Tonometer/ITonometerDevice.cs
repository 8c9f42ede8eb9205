/*
 * Declares what every tonometer implementation answers: identity and clock queries, reading and
 * clearing stored measurements, software update, listener start and registration, and Dispose for
 * releasing the device.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Domain;

namespace Jalmebex.Tonometer
{
    /// <summary>
    /// A tonometer as the managers and views use it.
    /// </summary>
    public interface ITonometerDevice : IDisposable
    {
        void StartListeners();
        DeviceType GetDeviceType();
        string GetSerialNumber();
        string GetSoftwareVersion();
        DateTime GetDeviceDateTime();
        void SetDeviceDateTime(DateTime newDateTime);
        List<TonometerMeasurement> GetMeasurements();
        void ClearMeasurements();
        void UpdateDeviceSoftware(string softwareData);
        void AddDeviceListener(TonometerListener listener);
        void RemoveDeviceListener(TonometerListener listener);
    }
}
