using System;
using System.Collections.Generic;

namespace Jalmebex.Domain
{
    /// <summary>
    /// Serializable for binary serialization, so every member type must be serializable too.
    /// </summary>
    [Serializable]
    public class ConnectedDevice
    {
        public DeviceDescription DeviceDescription { get; set; }
        /// <summary>
        /// Measurements and AllMeasurements are separate lists; nothing here keeps them consistent.
        /// </summary>
        public List<TonometerMeasurement> Measurements { get; set; }
        public List<TonometerMeasurement> AllMeasurements { get; set; }

        //Did the time get updated on the device levels
        public bool TimeUpdated { get; set; }
    }
}
