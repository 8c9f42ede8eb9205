using System;
using System.Linq;
using System.Runtime.Serialization;
using Jalmebex.Util;
using Kinet;

namespace Jalmebex.Domain
{
    /// <summary>
    /// Represents data of tonometer measurement in the database
    /// 
    /// We assume that one measurement consists of two eyes records but there can be one eye missing right now
    /// </summary>
    [Serializable]
    public class Measurement : IEquatable<Measurement>
    {
        #region Attributes

        //measurement common attributes
        private long? id;

        private DateTime timeOfMeasurement;


        private String unformattedTimeofMeasurement;


        private String deviceInstance;

        private DeviceType device;

        private String measurer;

        //left eye specific attributes
        private DeviceAttitude leftEyeDeviceAttitude;

        //right eye specific attributes
        private DeviceAttitude rightEyeDeviceAttitude;

        //both eyes specific attributes

        private float? rightEyePressureMin;

        private float? rightEyePressureMax;

        private float? leftEyePressureMin;

        private float? leftEyePressureMax;

        private String rightEyeDescription;

        private String leftEyeDescription;

        private float? leftEyePressure;

        private float? rightEyePressure;

        /// <summary>
        /// Allows older serialized data without importDate to still deserialize; in that case the
        /// field stays at the default DateTime.
        /// </summary>
        [OptionalField]
        private DateTime importDate;

        public long? Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Only min and max are checked, so a measurement holding only an exact pressure counts as
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return LeftEyePressureMin.IsEmpty && LeftEyePressureMax.IsEmpty && RightEyePressureMin.IsEmpty && RightEyePressureMax.IsEmpty; }
        }

        //Time of measurement for left eye (in the tonometer it's slightly different because of graph display)
        public DateTime LeftEyeTimeOfMeasurement { get; set; }

        //Time of measurement for right eye (in the tonometer it's slightly different because of graph display) 
        public DateTime RightEyeTimeOfMeasurement { get; set; }

        //Time of measurement
        public DateTime TimeOfMeasurement
        {
            get { return timeOfMeasurement; }
            set { timeOfMeasurement = value; }
        }

        public String UnformattedTimeofMeasurement
        {
            get { return unformattedTimeofMeasurement; }
            set { unformattedTimeofMeasurement = value; }
        }

        //Device serial number
        public String DeviceInstance
        {
            get { return deviceInstance; }
            set { deviceInstance = value; }
        }

        public DeviceType Device
        {
            get { return device; }
            set { device = value; }
        }

        //Measurer (who measured the person?)
        public String Measurer
        {
            get { return measurer; }
            set { measurer = value; }
        }

        /// <summary>
        /// Whether the device was upright or flipped during measurement, only jalmeBex 1 stores this value
        /// </summary>
        public DeviceAttitude LeftEyeDeviceAttitude
        {
            get { return leftEyeDeviceAttitude;  }
            set { leftEyeDeviceAttitude = value; }
        }

        /// <summary>
        /// Whether the device was upright or flipped during measurement, only jalmeBex 1 stores this value
        /// </summary>
        public DeviceAttitude RightEyeDeviceAttitude
        {
            get { return rightEyeDeviceAttitude;  }
            set { rightEyeDeviceAttitude = value; }
        }

        //Min Right eye preasure value measured by jalmeBex 1 Device, is passed to clipboard
        public Option<float?> RightEyePressureMin
        {
            get { return Opt.make(rightEyePressureMin); }
            // Storing the option's first element as the nullable field means an empty Option is
            // saved as null.
            set { rightEyePressureMin = value.FirstOrDefault(); }
        }

        //Max Right eye preasure value measured by jalmeBex 1 Device, is passed to clipbard
        public Option<float?> RightEyePressureMax
        {
            get { return Opt.make(rightEyePressureMax); }
            set { rightEyePressureMax = value.FirstOrDefault(); }
        }

        //Min Left eye preasure value measured by jalmeBex 1 Device, is passed to clipbard
        public Option<float?> LeftEyePressureMin
        {
            get { return Opt.make(leftEyePressureMin); }
            set { leftEyePressureMin = value.FirstOrDefault(); }
        }

        //Max Left eye preasure value measured by jalmeBex 1 Device, is passed to clipbard
        public Option<float?> LeftEyePressureMax
        {
            get { return Opt.make(leftEyePressureMax); }
            set { leftEyePressureMax = value.FirstOrDefault(); }
        }

        //Description of the right eye, passed to clipboard
        public String RightEyeDescription
        {
            get { return rightEyeDescription; }
            set { rightEyeDescription = value; }
        }

        //Description of the left eye, passed to clipboard
        public String LeftEyeDescription
        {
            get { return leftEyeDescription; }
            set { leftEyeDescription = value; }
        }

        //Left eye preasure value measured by jalmeBex Pro Device, is passed to clipbard
        public Option<float?> LeftEyePressure
        {
            get { return Opt.make(leftEyePressure); }
            set { leftEyePressure = value.FirstOrDefault(); }
        }

        //Right eye preasure value measured by jalmeBex Pro Device, is passed to clipbard
        public Option<float?> RightEyePressure
        {
            get { return Opt.make(rightEyePressure); }
            set { rightEyePressure = value.FirstOrDefault(); }
        }

        public DateTime ImportDate
        {
            get { return importDate; }
            set { importDate = value; }
        }

        #endregion

        #region Methods

        public Measurement()
        {
            // Stamped at construction, so both new and copied measurements get the current time.
            // Copy does not carry the date over.
            this.importDate = DateTime.Now;
        }

        public bool IsOriginatedFrom(TonometerMeasurement tonoMeasurement, string deviceInstance)
        {
            return (tonoMeasurement.MeasurementTime == LeftEyeTimeOfMeasurement || tonoMeasurement.MeasurementTime == RightEyeTimeOfMeasurement) && deviceInstance == DeviceInstance;
        }

        /// <summary>
        /// When both sides have a device serial, they are equal if serial and time match. Otherwise
        /// Id decides, and two null Ids count as equal. GetHashCode is not overridden, and other
        /// must not be null.
        /// </summary>
        public bool Equals(Measurement other)
        {
            if (DeviceInstance != null && other.DeviceInstance != null)
            {
                return DeviceInstance == other.DeviceInstance && TimeOfMeasurement == other.TimeOfMeasurement;
            }
            else
            {
                return Id == other.Id;
            }
        }

        /// <summary>
        /// Makes min hold the exact value and clears max, so the measurement displays as exact.
        /// Eyes without an exact value keep their ranges.
        /// </summary>
        public void ConvertToExactMeasurement()
        {
            if (LeftEyePressure.IsNotEmpty)
            {
                LeftEyePressureMin = LeftEyePressure;
                LeftEyePressureMax = Opt.make((float?)null);
            }
            if (RightEyePressure.IsNotEmpty)
            {
                RightEyePressureMin = RightEyePressure;
                RightEyePressureMax = Opt.make((float?)null);
            }
        }

        /// <summary>
        /// Id and ImportDate are not copied. The copy has a null Id and a fresh ImportDate.
        /// </summary>
        public Measurement Copy()
        {
            return new Measurement
            {
                Device = Device,
                DeviceInstance = DeviceInstance,
                LeftEyeDescription = LeftEyeDescription,
                RightEyeDescription = RightEyeDescription,
                LeftEyeDeviceAttitude = LeftEyeDeviceAttitude,
                RightEyeDeviceAttitude = RightEyeDeviceAttitude,
                LeftEyeTimeOfMeasurement = LeftEyeTimeOfMeasurement,
                RightEyeTimeOfMeasurement = RightEyeTimeOfMeasurement,
                TimeOfMeasurement = TimeOfMeasurement,
                UnformattedTimeofMeasurement = UnformattedTimeofMeasurement,
                Measurer = Measurer,

                LeftEyePressure = LeftEyePressure,
                RightEyePressure = RightEyePressure,
                LeftEyePressureMin = LeftEyePressureMin,
                RightEyePressureMin = RightEyePressureMin,
                LeftEyePressureMax = LeftEyePressureMax,
                RightEyePressureMax = RightEyePressureMax
            };
        }

        #endregion
    }
}
