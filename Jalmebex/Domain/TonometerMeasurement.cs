/*
 * Holds one reading whose fields are fixed after construction, except Eye, which stays settable.
 * The two shorter constructors feed the full one with DeviceAttitude.Undefined or DeviceType.None.
 * Readings compare by MeasurementTime alone, so sorting a list puts them in time order, and equal
 * times compare as 0 whatever the other fields hold.
 */
using System;

namespace Jalmebex.Domain
{
    /// <summary>
    /// One reading as downloaded from a tonometer. Readings sort by time.
    /// </summary>
    [Serializable]
    public class TonometerMeasurement : IComparable<TonometerMeasurement>
    {
        public TonometerMeasurement(long id, DateTime time, Eye eye, float pressure, int level, DeviceType device, DeviceAttitude attitude)
        {
            Id = id;
            MeasurementTime = time;
            Eye = eye;
            Pressure = pressure;
            Level = level;
            Device = device;
            DeviceAttitude = attitude;
        }

        public TonometerMeasurement(long id, DateTime time, Eye eye, float pressure, int level, DeviceType device)
            : this(id, time, eye, pressure, level, device, DeviceAttitude.Undefined)
        {
        }

        /// <summary>
        /// The int pressure widens to float on the way to the full constructor, and the device type
        /// becomes None.
        /// </summary>
        public TonometerMeasurement(long id, DateTime time, Eye eye, int pressure, int level, DeviceAttitude attitude)
            : this(id, time, eye, pressure, level, DeviceType.None, attitude)
        {
        }

        public long Id { get; private set; }

        public DateTime MeasurementTime { get; private set; }

        public Eye Eye { get; set; }

        public float Pressure { get; private set; }

        /// <summary>
        /// The device's StdL plus one.
        /// </summary>
        public int Level { get; private set; }

        public DeviceType Device { get; private set; }

        public DeviceAttitude DeviceAttitude { get; private set; }

        /// <summary>
        /// A reading the device could take: a pressure above zero.
        /// </summary>
        public bool IsValidMeasurement
        {
            // Zero, a negative value and NaN all fail this test.
            get { return Pressure > 0; }
        }

        public int CompareTo(TonometerMeasurement other)
        {
            // A null other throws, since its MeasurementTime is read.
            return MeasurementTime.CompareTo(other.MeasurementTime);
        }
    }
}
