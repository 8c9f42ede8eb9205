/*
 * Tests the domain layer. Raw tonometer readings are grouped into measurements, a corneal
 * thickness adjustment is applied, pressures become text, measurements are compared for equality,
 * and raised state codes are routed to their handlers. The helpers build readings at minute
 * offsets from one fixed start time. They run the converter with a 15-minute window and a fresh id
 * counter on every call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Jalmebex.Domain;
using Jalmebex.Event;
using Xunit;

namespace Jalmebex.Tests
{
    public class DomainTests
    {
        /// <summary>
        /// A counter that starts at zero, so the first id is 1. Each Convert call makes a new one,
        /// so ids start over every time.
        /// </summary>
        private class Ids : IIdGenerator
        {
            private long last;
            public long GetNextId() { return ++last; }
        }

        /// <summary>
        /// A bare DispatcherObject. It binds to the dispatcher of the thread that creates it and
        /// gives StateHandler the owner it needs.
        /// </summary>
        private class Owner : DispatcherObject { }

        /// <summary>
        /// All readings are placed at minute offsets from this time, so expected times can be built
        /// from Start.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 10, 0, 0);

        private static TonometerMeasurement Reading(int minute, Eye eye, float pressure, DeviceType device)
        {
            // The minute is used as the reading's first constructor argument and also as its time
            // offset.
            return new TonometerMeasurement(minute, Start.AddMinutes(minute), eye, pressure, 1, device);
        }

        private static List<Measurement> Convert(bool exact, params TonometerMeasurement[] readings)
        {
            // Always uses a 15-minute window. The exact flag is passed to the converter unchanged.
            return TonometerMeasurementConverter.ConvertMeasurements(new List<TonometerMeasurement>(readings), TimeSpan.FromMinutes(15), new Ids(), exact);
        }

        [Fact]
        public void ReadingsPairIntoMeasurementsWithinTheWindow()
        {
            // The readings are right 12 at minute 0, left 16 at minute 1, right 20 at minute 2 and
            // left 55 at minute 30.
            var measurements = Convert(false,
                Reading(0, Eye.Right, 12, DeviceType.JalmebexOne),
                Reading(1, Eye.Left, 16, DeviceType.JalmebexOne),
                Reading(2, Eye.Right, 20, DeviceType.JalmebexOne),
                Reading(30, Eye.Left, 55, DeviceType.JalmebexOne));

            // Minutes 0 and 1 form one measurement. Minute 2 repeats the right eye, and minute 30
            // is beyond the window, so each starts its own measurement.
            Assert.Equal(3, measurements.Count);
            // One readings are stored as the band they fall in.
            Assert.Equal(10f, measurements[0].RightEyePressureMin.Value);
            // A reading of 12 becomes the band 10 to 14. The left reading of 16 falls in the band
            // that starts at 14.
            Assert.Equal(14f, measurements[0].RightEyePressureMax.Value);
            Assert.Equal(14f, measurements[0].LeftEyePressureMin.Value);
            // The measurement takes the time of its earliest reading.
            Assert.Equal(Start, measurements[0].TimeOfMeasurement);
            // A repeated right eye starts a new measurement, the 15 minute gap another one.
            Assert.Equal(18f, measurements[1].RightEyePressureMin.Value);
            // The second measurement holds only a right eye, so its left side stays empty.
            Assert.True(measurements[1].LeftEyePressureMin.IsEmpty);
            // A reading of 55 lies above the top band. It keeps a minimum of 50 and has no
            // maximum.
            Assert.Equal(50f, measurements[2].LeftEyePressureMin.Value);
            Assert.True(measurements[2].LeftEyePressureMax.IsEmpty);
            // With no maximum, the text is ">" and the minimum.
            Assert.Equal(">50", TonometerMeasurementConverter.GetPressureText(DeviceType.JalmebexOne, false, measurements[2].LeftEyePressure, measurements[2].LeftEyePressureMin, measurements[2].LeftEyePressureMax));
            // With both bounds, the text is the minimum and maximum joined by a dash.
            Assert.Equal("18-21", TonometerMeasurementConverter.GetPressureText(DeviceType.JalmebexOne, false, measurements[1].RightEyePressure, measurements[1].RightEyePressureMin, measurements[1].RightEyePressureMax));
        }

        [Fact]
        public void ProAndExactReadingsKeepTheirValue()
        {
            // A Pro reading is converted without the exact flag, and a One reading with it.
            var pro = Convert(false, Reading(0, Eye.Right, 12.5f, DeviceType.JalmebexPro))[0];
            var one = Convert(true, Reading(0, Eye.Right, 12.5f, DeviceType.JalmebexOne))[0];

            // In both cases the value is kept as the minimum with no maximum, instead of being
            // turned into a band.
            Assert.Equal(12.5f, pro.RightEyePressureMin.Value);
            Assert.True(pro.RightEyePressureMax.IsEmpty);
            // The device type is copied from the reading onto the measurement.
            Assert.Equal(DeviceType.JalmebexPro, pro.Device);
            Assert.Equal(12.5f, one.RightEyePressureMin.Value);
            Assert.True(one.RightEyePressureMax.IsEmpty);
        }

        [Fact]
        public void CornealThicknessShiftsThePressureAndItsBand()
        {
            // A One reading on the right and a Pro reading on the left pair into one measurement.
            var measurement = Convert(false, Reading(0, Eye.Right, 20, DeviceType.JalmebexOne), Reading(1, Eye.Left, 20, DeviceType.JalmebexPro))[0];

            var adjusted = TonometerMeasurementConverter.ConvertToCctAdjustedMeasurement(measurement, 545, 500, false);

            // The right pressure goes from 20 to 21.6. Its band now reads 21 to 24, where the
            // unadjusted 20 gave 18 to 21.
            Assert.Equal(21.6f, adjusted.RightEyePressure.Value);
            Assert.Equal(21f, adjusted.RightEyePressureMin.Value);
            Assert.Equal(24f, adjusted.RightEyePressureMax.Value);
            // The left side keeps its pressure of 20.
            Assert.Equal(20f, adjusted.LeftEyePressure.Value);
            // The input measurement is not changed; the adjusted values are on the returned
            // object.
            Assert.Equal(20f, measurement.RightEyePressure.Value);

            // A thick cornea can push a reading below 5, into the first band.
            var low = Convert(false, Reading(0, Eye.Right, 6, DeviceType.JalmebexOne), Reading(1, Eye.Left, 6, DeviceType.JalmebexOne))[0];
            var lowAdjusted = TonometerMeasurementConverter.ConvertToCctAdjustedMeasurement(low, 600, 600, false);
            // After this adjustment both eyes land in the band whose maximum is 5.
            Assert.Equal(5f, lowAdjusted.RightEyePressureMax.Value);
            Assert.Equal(5f, lowAdjusted.LeftEyePressureMax.Value);
            // A band capped at 5 is written as "<5".
            Assert.Equal("<5", TonometerMeasurementConverter.GetPressureText(DeviceType.JalmebexOne, false, lowAdjusted.LeftEyePressure, lowAdjusted.LeftEyePressureMin, lowAdjusted.LeftEyePressureMax));
        }

        [Fact]
        public void MeasurementsMatchByDeviceAndTimeElseById()
        {
            var reading = Reading(5, Eye.Left, 15, DeviceType.JalmebexOne);
            // This measurement has a device instance, a time and a left eye time that match the
            // reading, and Id 1.
            var fromDevice = new Measurement { DeviceInstance = "1234CD567", TimeOfMeasurement = reading.MeasurementTime, LeftEyeTimeOfMeasurement = reading.MeasurementTime, Id = 1 };
            // Same device instance and time as the first, but a different Id.
            var sameReading = new Measurement { DeviceInstance = "1234CD567", TimeOfMeasurement = reading.MeasurementTime, Id = 2 };
            // Has only an Id, with no device data.
            var typedIn = new Measurement { Id = 1 };

            // These two are equal because device instance and time match, even though their Ids
            // differ.
            Assert.True(fromDevice.Equals(sameReading));
            // With no device data on one side, equality falls back to the Id, and both have 1.
            Assert.True(fromDevice.Equals(typedIn));
            // The Ids differ and one side has no device data, so these two are not equal. Equality
            // is therefore not transitive here.
            Assert.False(sameReading.Equals(typedIn));
            // Matching a reading needs both its time and the same device serial.
            Assert.True(fromDevice.IsOriginatedFrom(reading, "1234CD567"));
            Assert.False(fromDevice.IsOriginatedFrom(reading, "1234CD999"));
        }

        [Fact]
        public void RaisedStateReachesTheHandlerRegisteredForIt()
        {
            var heard = new List<StateEventArgs>();
            var handler = new StateHandler<StateEventArgs>(new Owner());
            // Only TONO_MEASUREMENTS_COPIED is registered. Every other code raised must miss the
            // list.
            handler.Add(StateCode.TONO_MEASUREMENTS_COPIED, heard.Add);
            StateEventHandler<StateEventArgs> listener = (s, e) => handler.Execute(e);
            // StateEvent is static, so the finally block detaches the listener even when a raise
            // throws. Without that, later tests would still call this handler.
            StateEventControl.StateEvent += listener;
            try
            {
                // A code with no registered action, so it must add nothing to the list.
                new StateEventControl().RaiseStateEvent(StateCode.TonometerConnected);
                new StateEventControl().RaiseStateEvent(StateCode.TONO_MEASUREMENTS_COPIED, 7, true);
            }
            finally
            {
                StateEventControl.StateEvent -= listener;
            }

            // Only the second raise arrived. Its extra arguments come back as PersonId 7 and
            // NewPerson true.
            var args = Assert.Single(heard);
            Assert.Equal(7, args.PersonId);
            Assert.True(args.NewPerson);
        }
    }
}
