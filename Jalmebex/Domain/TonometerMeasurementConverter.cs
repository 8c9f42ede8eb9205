/*
 * Turns raw tonometer readings into two-eye Measurement records, and adjusts and formats their
 * pressures. ConvertMeasurements cuts a reading list into groups at large time gaps.
 * CreateMeasurements then pairs each group's readings into left/right Measurements, filling each
 * eye with an exact value or with the pressureIntervals band that holds it.
 * ConvertToCctAdjustedMeasurement shifts the exact pressures of a copied Measurement for corneal
 * thickness and, for JalmebexOne and JalmebexHome, rebuilds the bands. GetPressureText renders a
 * value as a number or a band. The band lookups share FindPressureIntervalIndex and the
 * pressureIntervals table.
 */
using System;
using System.Linq;
using Jalmebex.Util;
using Kinet;

namespace Jalmebex.Domain
{
    using System.Collections.Generic;

    public class TonometerMeasurementConverter
    {
        /// <summary>
        /// Ascending band bounds: a pressure p lies in the band from pressureIntervals[i-1] up to
        /// just below pressureIntervals[i]. The int.MaxValue entry ends the index scan. 50, at
        /// Length-2, is the highest real bound, so values from 50 up land on the sentinel index 12.
        /// </summary>
        private static int[] pressureIntervals = new int[] { 5, 7, 10, 14, 18, 21, 24, 27, 30, 35, 40, 50, int.MaxValue };

        /// <summary>
        /// Returns a thickness-adjusted copy; the passed Measurement is not modified. Each exact
        /// pressure is shifted with the thickness of its own eye, and Min/Max are then brought in
        /// line with the shifted values.
        /// </summary>
        public static Measurement ConvertToCctAdjustedMeasurement(Measurement m, int leftCornealThickness, int rightCornealThickness, bool exactOneMeasurements)
        {
            // Copy does not carry Id or ImportDate over, so the result has no Id and a new
            // ImportDate.
            Measurement adjusted = m.Copy();
            //obliterate any min/max intervals to single value
            if (adjusted.LeftEyePressureMax.IsEmpty && adjusted.LeftEyePressure.IsEmpty && adjusted.LeftEyePressureMin.IsNotEmpty)
            {
                // A record with only Min set holds an exact value there, as after
                // ConvertToExactMeasurement. For example, Min 18 becomes Pressure 18 so that the
                // shift below can reach it.
                adjusted.LeftEyePressure = Opt.make(adjusted.LeftEyePressureMin.Value);
            }
            if (adjusted.RightEyePressureMax.IsEmpty && adjusted.RightEyePressure.IsEmpty && adjusted.RightEyePressureMin.IsNotEmpty)
            {
                adjusted.RightEyePressure = Opt.make(adjusted.RightEyePressureMin.Value);
            }

            // The case is chosen by the original device. Any other device type gets only the step
            // above and no thickness shift.
            switch (m.Device)
            {
                case DeviceType.JalmebexOne:
                case DeviceType.JalmebexPro:
                case DeviceType.JalmebexHome:
                    if (adjusted.LeftEyePressure.IsNotEmpty)
                    {
                        // Example for JalmebexOne: 20 with left thickness 445 gives 20 + 0.035 *
                        // 100 = 23.5.
                        adjusted.LeftEyePressure = Opt.make((float?)GetCctAdjustedPressure(adjusted.LeftEyePressure.Value.Value, m.Device, leftCornealThickness));
                    }
                    if (adjusted.RightEyePressure.IsNotEmpty)
                    {
                        adjusted.RightEyePressure = Opt.make((float?)GetCctAdjustedPressure(adjusted.RightEyePressure.Value.Value, m.Device, rightCornealThickness));
                    }

                    if (m.Device == DeviceType.JalmebexOne || m.Device == DeviceType.JalmebexHome)
                    {
                        // These two devices record bands, so each band is rebuilt around the
                        // shifted pressure; JalmebexPro records skip this.
                        SetPressureIntervals(adjusted);
                    }
                    // An empty Max marks an exact value held in Min, so Min takes the shifted
                    // pressure. Trace: a band record shifted to 52 gets Min 50 and an empty Max
                    // from SetPressureIntervals, so Min then becomes 52 here.
                    if (adjusted.LeftEyePressureMax.IsEmpty)
                    {
                        adjusted.LeftEyePressureMin = adjusted.LeftEyePressure;
                    }
                    if (adjusted.RightEyePressureMax.IsEmpty)
                    {
                        adjusted.RightEyePressureMin = adjusted.RightEyePressure;
                    }
                    break;
                default: 
                    break;
            }
            return adjusted;
        }

        /// <summary>
        /// Builds the text for one eye. The exact pressure is preferred, then Min, then Max, and
        /// with none set the result is an empty string. Min and Max are always printed as plain
        /// numbers.
        /// </summary>
        public static String GetPressureText(DeviceType device, bool exactOneMeasurements, Option<float?> pressure, Option<float?> minPressure, Option<float?> maxPressure)
        {
            if (pressure.IsNotEmpty)
            {
                // This reads as (device is neither JalmebexOne nor JalmebexHome) ||
                // exactOneMeasurements, because && binds tighter. So only those two devices show a
                // band, and only when exact output is not requested.
                return GetPressureText(pressure.Value.Value, device != DeviceType.JalmebexOne && device != DeviceType.JalmebexHome || exactOneMeasurements);
            }
            else if (minPressure.IsNotEmpty)
            {
                return GetPressureText(minPressure.Value.Value, true);
            }
            else if (maxPressure.IsNotEmpty)
            {
                return GetPressureText(maxPressure.Value.Value, true);
            }
            return "";
        }

        /// <summary>
        /// Corrects pressure for corneal thickness relative to 545, adding 0.035 per unit for
        /// JalmebexOne and JalmebexHome and 0.02 for JalmebexPro, then rounding to one decimal. A
        /// thinner cornea raises the value and a thicker one lowers it; for example, Pro with 20 at
        /// 445 gives 22.
        /// </summary>
        public static float GetCctAdjustedPressure(float pressure, DeviceType deviceType, int cornealThickness)
        {
            switch (deviceType)
            {
                case DeviceType.JalmebexOne:
                case DeviceType.JalmebexHome:
                    return (float) Math.Round(pressure + 0.035f * (545 - cornealThickness), 1);

                case DeviceType.JalmebexPro:
                    return (float) Math.Round(pressure + 0.02f * (545 - cornealThickness), 1);

                default:
                    break;
            }
            // Any other device type gets the pressure back unchanged.
            return pressure;
        }

        /// <summary>
        /// Returns the index of the first bound greater than pressure, or -1 below 5. Examples: 15
        /// gives 4 (band 14-18), 14 also gives 4, 5 gives 1, and 50 or more gives the sentinel
        /// index 12.
        /// </summary>
        protected static int FindPressureIntervalIndex(float pressure)
        {
            int i = 0;
            if (pressureIntervals[i] > pressure)
            {
                return -1;
            }
            // The empty loop body only advances i, and the int.MaxValue entry stops it for any
            // pressure below int.MaxValue.
            for (; pressureIntervals[i] <= pressure; i++)
            {
            }
            return i;
        }

        /// <summary>
        /// Values under 5 give the text &lt;5 and values over 50 give &gt;50, whatever accurate is.
        /// Otherwise accurate prints the number through float.ToString in the current culture, and
        /// inaccurate prints its band.
        /// </summary>
        public static String GetPressureText(float pressure, bool accurate)
        {
            int i = FindPressureIntervalIndex(pressure);
            if (i < 0)
            {
                return "<" + pressureIntervals[0];
            }
            if (pressure > pressureIntervals[pressureIntervals.Length - 2])
            {
                return ">" + pressureIntervals[pressureIntervals.Length - 2];
            }
            if (!accurate)
            {
                // Exactly 50 passes the check above with index 12, so i is moved back to print
                // 40-50.
                if (i == pressureIntervals.Length - 1)
                {
                    i--;
                }
                // Example: 15 has index 4 and prints 14-18. A bound value such as 14 opens its
                // band.
                return pressureIntervals[i - 1] + "-" + pressureIntervals[i];
            }
            return pressure.ToString();
        }

        //converts cct dependant measurements to Person's measurements and grouping them when necessary
        public static List<Measurement> ConvertMeasurements(List<TonometerMeasurement> tonometerMeasurements, TimeSpan groupingInterval, IIdGenerator idGenerator, bool exactOneMeasurements)
        {
            // The result keeps group order. Ids come from idGenerator each time a new Measurement
            // is started.
            List<Measurement> measurements = new List<Measurement>();
            List<List<TonometerMeasurement>> groups = SplitTonoMeasurementsToGroups(tonometerMeasurements, groupingInterval);
            foreach (List<TonometerMeasurement> group in groups)
            {
                measurements.AddRange(CreateMeasurements(group, idGenerator, exactOneMeasurements));
            }
            return measurements;
        }

        /// <summary>
        /// Starts a new group whenever the gap to the previous reading reaches groupingInterval, so
        /// a chain of close readings stays one group however long it runs. Example with a 5-minute
        /// interval: readings at 10:00, 10:03, 10:07 and 10:20 give [10:00, 10:03, 10:07] and
        /// [10:20]. Gaps are taken in list order.
        /// </summary>
        private static List<List<TonometerMeasurement>> SplitTonoMeasurementsToGroups(List<TonometerMeasurement> tonoMeasurements, TimeSpan groupingInterval)
        {
            List<List<TonometerMeasurement>> groups = new List<List<TonometerMeasurement>>();
            List<TonometerMeasurement> group = null;
            // Using year 1 as the previous time makes the first reading's gap its whole date, so
            // that reading opens the first group. Empty input returns an empty list.
            DateTime lastTime = new DateTime(1, 1, 1);
            foreach (TonometerMeasurement m in tonoMeasurements)
            {
                if (m.MeasurementTime - lastTime >= groupingInterval)
                {
                    if (group != null)
                    {
                        groups.Add(group);
                    }
                    group = new List<TonometerMeasurement>();
                }
                group.Add(m);
                lastTime = m.MeasurementTime;
            }
            // Adds the last group, which the loop itself never pushes.
            if (group != null && group.Count > 0)
            {
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// Turns one group into Measurements that each hold at most one reading per eye. A reading
        /// for an eye that is already filled closes the current Measurement and opens a new one.
        /// Example: readings R, L, L, R give {R, L} and {L, R}.
        /// </summary>
        private static List<Measurement> CreateMeasurements(List<TonometerMeasurement> tonoMeasurements, IIdGenerator idGenerator, bool exactOneMeasurements)
        {
            // Device and exactness are decided per group. A single JalmebexHome reading makes
            // every Measurement JalmebexHome; otherwise a single JalmebexOne reading makes them
            // all JalmebexOne; otherwise they all count as JalmebexPro.
            bool jalmeBexOne = tonoMeasurements.Exists(IsJalmebexOneTonoMeasurement);
            bool jalmeBexPro = tonoMeasurements.Exists(IsJalmebexProTonoMeasurement);
            bool jalmeBexHome = tonoMeasurements.Exists(IsJalmebexHomeTonoMeasurement);
            List<Measurement> measurements = new List<Measurement>();
            Measurement measurement = null;
            foreach (TonometerMeasurement tm in tonoMeasurements)
            {
                if (measurement != null)
                {
                    // Both Min and Max are tested because a band can leave one of them empty;
                    // below 5, for example, only Max is set.
                    if (tm.Eye == Eye.Left && (measurement.LeftEyePressureMin.IsNotEmpty || measurement.LeftEyePressureMax.IsNotEmpty))
                    {
                        measurements.Add(measurement);
                        measurement = null;
                    }
                    if (tm.Eye == Eye.Right && (measurement.RightEyePressureMin.IsNotEmpty || measurement.RightEyePressureMax.IsNotEmpty))
                    {
                        measurements.Add(measurement);
                        measurement = null;
                    }
                }
                if (measurement == null)
                {
                    measurement = new Measurement();
                    if (jalmeBexHome)
                    {
                        measurement.Device = DeviceType.JalmebexHome;
                    }
                    else if (jalmeBexOne)
                    {
                        measurement.Device = DeviceType.JalmebexOne;
                    }
                    else
                    {
                        measurement.Device = DeviceType.JalmebexPro;
                    }
                    measurement.Id = idGenerator.GetNextId();
                    // A Measurement takes the time of its first reading.
                    measurement.TimeOfMeasurement = tm.MeasurementTime;
                }
                // Values are exact unless the group has a JalmebexOne or JalmebexHome reading and
                // exactOneMeasurements is false.
                SetMeasurementEyePressureAndTime(measurement, tm, !jalmeBexOne && !jalmeBexHome || exactOneMeasurements);
            }
            // measurement is not null here, because every group from SplitTonoMeasurementsToGroups
            // holds at least one reading.
            if (!measurement.IsEmpty)
                measurements.Add(measurement);
            return measurements;
        }

        private static void SetMeasurementEyePressureAndTimeOld(Measurement measurement, TonometerMeasurement sourceMeasurement, bool exactMeasurements)
        {
            float pressure = sourceMeasurement.Pressure;
            if (exactMeasurements)
            {
                Option<float?> pressureOpt = Opt.make((float?) pressure);
                //one measurement -> exact pressure value for both min and max
                if (sourceMeasurement.Eye == Eye.Right)
                {
                    measurement.RightEyePressureMin = pressureOpt;
                    measurement.RightEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.RightEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.RightEyePressure = Opt.make((float?)pressure);
                }
                else
                {
                    measurement.LeftEyePressureMin = pressureOpt;
                    measurement.LeftEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.LeftEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.LeftEyePressure = Opt.make((float?)pressure);
                }
            }
            else
            {
                int index = FindPressureIntervalIndex(pressure);
                Option<float?> minPressure = Option<float?>.Empty;
                Option<float?> maxPressure = Option<float?>.Empty;
                if (index >= 1)
                {
                    minPressure = Opt.make((float?)pressureIntervals[index - 1]);
                }
                if (index < pressureIntervals.Length - 1)
                {
                    maxPressure = Opt.make((float?)pressureIntervals[index]);
                }
                if (sourceMeasurement.Eye == Eye.Right)
                {
                    measurement.RightEyePressureMin = minPressure;
                    measurement.RightEyePressureMax = maxPressure;
                    measurement.RightEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.RightEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.RightEyePressure = Opt.make((float?)pressure);
                }
                else
                {
                    measurement.LeftEyePressureMin = minPressure;
                    measurement.LeftEyePressureMax = maxPressure;
                    measurement.LeftEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.LeftEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.LeftEyePressure = Opt.make((float?)pressure);
                }
            }
        }

        /// <summary>
        /// Fills one eye of measurement from a reading. It sets the time, the device attitude and
        /// the exact pressure in Pressure, plus either the exact value in Min or the enclosing band
        /// in Min/Max.
        /// </summary>
        private static void SetMeasurementEyePressureAndTime(Measurement measurement, TonometerMeasurement sourceMeasurement, bool exactMeasurements)
        {
            float pressure = sourceMeasurement.Pressure;
            if (exactMeasurements)
            {
                Option<float?> pressureOpt = Opt.make((float?)pressure);
                //one measurement -> exact pressure value for both min and max
                if (sourceMeasurement.Eye == Eye.Right)
                {
                    // Only Min and Pressure receive the value here. Max is not written, so on a
                    // new Measurement it stays empty, which later code reads as an exact record.
                    measurement.RightEyePressureMin = pressureOpt;
                    measurement.RightEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.RightEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.RightEyePressure = Opt.make((float?)pressure);
                }
                else
                {
                    measurement.LeftEyePressureMin = pressureOpt;
                    measurement.LeftEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.LeftEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.LeftEyePressure = Opt.make((float?)pressure);
                }
            }
            else
            {
                // Example: 15.3 gives index 4, Min 14 and Max 18; 52 gives index 12, Min 50 and no
                // Max.
                int index = FindPressureIntervalIndex(pressure);
                Option<float?> minPressure = Option<float?>.Empty;
                Option<float?> maxPressure = Option<float?>.Empty;
                // Below 5 the index is moved to 0, which gives no Min and a Max of 5.
                if (index == -1)
                    index++;
                if (index > 0)
                {
                    minPressure = Opt.make((float?)pressureIntervals[index - 1]);
                }
                // At 50 and above the index is the sentinel, so max stays empty.
                if (index < pressureIntervals.Length - 1)
                {
                    maxPressure = Opt.make((float?)pressureIntervals[index]);
                }
                if (sourceMeasurement.Eye == Eye.Right)
                {
                    measurement.RightEyePressureMin = minPressure;
                    measurement.RightEyePressureMax = maxPressure;
                    measurement.RightEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.RightEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.RightEyePressure = Opt.make((float?)pressure);
                }
                else
                {
                    measurement.LeftEyePressureMin = minPressure;
                    measurement.LeftEyePressureMax = maxPressure;
                    measurement.LeftEyeTimeOfMeasurement = sourceMeasurement.MeasurementTime;
                    measurement.LeftEyeDeviceAttitude = sourceMeasurement.DeviceAttitude;
                    measurement.LeftEyePressure = Opt.make((float?)pressure);
                }
            }
        }

        private static List<TonometerMeasurement> SetJalmebexOneTonoMeasurementEyes(List<TonometerMeasurement> tonoMeasurements)
        {
            List<TonometerMeasurement> modified = new List<TonometerMeasurement>();
            Eye eye = Eye.Right;
            foreach (TonometerMeasurement m in tonoMeasurements)
            {
                modified.Add(new TonometerMeasurement(m.Id, m.MeasurementTime, eye, m.Pressure, m.Level, m.Device));
                eye = eye == Eye.Right ? Eye.Left : Eye.Right;
            }
            return modified;
        }

        /// <summary>
        /// These are predicates for the List.Exists calls in CreateMeasurements.
        /// </summary>
        private static bool IsJalmebexOneTonoMeasurement(TonometerMeasurement measurement)
        {
            return measurement.Device == DeviceType.JalmebexOne;
        }

        private static bool IsJalmebexProTonoMeasurement(TonometerMeasurement measurement)
        {
            return measurement.Device == DeviceType.JalmebexPro;
        }

        private static bool IsJalmebexHomeTonoMeasurement(TonometerMeasurement measurement)
        {
            return measurement.Device == DeviceType.JalmebexHome;
        }


        private static float CalculateGroupPressure(List<TonometerMeasurement> tonoMeasurements, Eye eye)
        {
            return (float) Math.Round(tonoMeasurements.FindAll(v => v.Eye == eye).Average(v => v.Pressure), 1);
        }

        /// <summary>
        /// Rebuilds each eye's band from its exact pressure, but only where Pressure, Min and Max
        /// are all set. Unlike the fill code, it clears Min or Max at the ends. Example: a 14-18
        /// band whose pressure was shifted to 19.1 becomes 18-21.
        /// </summary>
        private static void SetPressureIntervals(Measurement m)
        {
            if (m.LeftEyePressure.IsNotEmpty && (m.LeftEyePressureMin.IsNotEmpty && m.LeftEyePressureMax.IsNotEmpty))
            {
                int index = FindPressureIntervalIndex((float)m.LeftEyePressure.Value);
                // Below 5, index 0 clears Min and sets Max to 5; from 50 up, Min is 50 and Max is
                // cleared.
                if (index == -1)
                    index++;
                if (index > 0)
                {
                    m.LeftEyePressureMin = Opt.make((float?)pressureIntervals[index - 1]);
                }
                else
                {
                    m.LeftEyePressureMin = Opt.make((float?)null);
                }
                if (index < pressureIntervals.Length - 1)
                {
                    m.LeftEyePressureMax = Opt.make((float?)pressureIntervals[index]);
                }
                else
                {
                    m.LeftEyePressureMax = Opt.make((float?)null);
                }
            }
            if (m.RightEyePressure.IsNotEmpty && (m.RightEyePressureMin.IsNotEmpty && m.RightEyePressureMax.IsNotEmpty))
            {
                int index = FindPressureIntervalIndex((float)m.RightEyePressure.Value);
                if (index == -1)
                    index++;
                if (index > 0)
                {
                    m.RightEyePressureMin = Opt.make((float?)pressureIntervals[index - 1]);
                }
                else
                {
                    m.RightEyePressureMin = Opt.make((float?)null);
                }
                if (index < pressureIntervals.Length - 1)
                {
                    m.RightEyePressureMax = Opt.make((float?)pressureIntervals[index]);
                }
                else
                {
                    m.RightEyePressureMax = Opt.make((float?)null);
                }
            }
        }
    }
}
