/*
 * Gives the TonometerDevice overrides for a device that reports itself as DeviceType.JalmebexPro.
 * It returns fixed text for the serial number and software version, the host's current time, and
 * an empty measurement list. The set, reset, update and clear operations do nothing.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Domain;

namespace Jalmebex.Tonometer
{
    public class Ta01TonometerDevice : TonometerDevice
    {
        /// <summary>
        /// All construction work is done by the base class, which receives the id generator.
        /// </summary>
        public Ta01TonometerDevice(IIdGenerator idGenerator) : base(idGenerator)
        { }


        /// <summary>
        /// Gets the device type. <see cref="Jalmebex.Tonometer.TonometerDevice.GetDeviceType"/>
        /// </summary>
        /// <returns>DeviceType.JalmebexPro</returns>
        public override DeviceType GetDeviceType()
        {
            return DeviceType.JalmebexPro;
        }

        public override string GetSerialNumber()
        {
            String serialFormat = "YYWWMPNNN";
            return serialFormat;
        }

        public override string GetSoftwareVersion()
        {
            return "1.2.x";
        }

        public override DateTime GetDeviceDateTime()
        {
            // The value comes from the local machine clock, so it holds no device state.
            return DateTime.Now;  
        }

        public override void ResetDevice()
        {
            //not implemented
        }

        public override void SetDeviceDateTime(DateTime newDateTime)
        {
            //not implemented
        }

        public override void UpdateDeviceSoftware(string softwareData)
        {
            //not implemented
        }


        public override void ClearMeasurements()
        {
            //not implemented
        }

       public override List<TonometerMeasurement> GetMeasurements()
        {
            // Each call builds a new empty list, so a caller that adds to it does not change later
            // results.
            List<TonometerMeasurement> measurements = new List<TonometerMeasurement>();
                        
            return measurements;
        }

        /// <summary>
        /// In the standard dispose pattern, passing false tells Dispose it runs from the finalizer,
        /// so managed objects are not touched.
        /// </summary>
        ~Ta01TonometerDevice()
        {
            Dispose(false);
        }
    }
}
