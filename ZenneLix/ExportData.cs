using System;
using System.Collections.Generic;
using Jalmebex.Domain;

namespace ZenneLix
{
    /// <summary>
    /// One patient's measurements as handed to IDataExportManager. A CCT value of 0 means unset.
    /// </summary>
    public class ExportData
    {
        public ExportData()
        {
            Measurements = new List<ExportMeasurementData>();
        }

        public string Name { get; set; }
        public string PersonalId { get; set; }
        public double CCTLeft { get; set; }
        public double CCTRight { get; set; }
        public List<ExportMeasurementData> Measurements { get; set; }
    }

    /// <summary>
    /// One measurement row; pressures are display texts (e.g. "15", "14-16", "&gt;50"), null or
    /// empty when the eye was not measured.
    /// </summary>
    public class ExportMeasurementData
    {
        public DateTime MeasureDate { get; set; }
        public string Measurer { get; set; }
        public string DeviceName { get; set; }
        public DeviceAttitude AttitudeLeft { get; set; }
        public DeviceAttitude AttitudeRight { get; set; }
        public string ConditionsLeft { get; set; }
        public string ConditionsRight { get; set; }
        public string PressureLeft { get; set; }
        public string PressureRight { get; set; }
    }
}
