/*
 * Manages one list of tonometer readings taken from a device, pairing a list view with a header
 * that picks the person. Each handler gets a unique id from a static counter. Each row records
 * which handler owns it and which handler currently holds it, so readings can move between lists.
 * Init must run before CopyMeasurements or GetMeasurements. Copying converts the held readings
 * that are not deleted, appends them to the selected person and raises state events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmebex.DomainExt;
using Jalmebex.Domain;
using ZenneLix;
using Jalmebex.Event;
using Jalmebex.Util;

namespace Jalmebex.View
{
    static class HandlerIdGenerator
    {
        /// <summary>
        /// The counter starts at 0 and goes up by one per call, so the first handler gets id 0 and
        /// the second gets 1.
        /// </summary>
        static private long Id;

        public static long NextId()
        {
            return Id++;
        }
    }

    public class DeviceMeasurementListHandler
    {
        public long Id { get; set; }

        public DeviceMeasurementList List { get; set; }
        public DeviceMeasurementListHeader Header { get; set; }
        IEnumerable<TonometerMeasurementExt> Measurements;
        int numberOfList;
        public bool MainOwner { get; set; }

        public DeviceMeasurementListHandler(int numberOfList)
        {
            this.numberOfList = numberOfList;
            Id = HandlerIdGenerator.NextId();
            List = new DeviceMeasurementList(Id);
            Header = new DeviceMeasurementListHeader(numberOfList);
        }

        public void Init(IEnumerable<TonometerMeasurementExt> measurements, bool mainOwner)
        {
            Measurements = measurements;
            MainOwner = mainOwner;
            // Only the main owner claims the rows, setting itself as both owner and holder and
            // marking invalid readings as deleted. Other lists keep whatever ids the rows already
            // have.
            if (mainOwner)
                Measurements.ToList().ForEach(m =>
                    {
                        m.OwnerHandlerId = Id;
                        m.HolderHandlerId = Id;
                        m.IsDeleted = !m.IsValidMeasurement;
                    });
            List.Init(measurements);
            Header.Init();
        }

        public void CopyMeasurements()
        {
            var model = Session.Instance.Model;
            var sessionMeasurements = GetMeasurements();
            // Conversion receives a fixed 15-minute time span, the model and the licence flag.
            var measurements = TonometerMeasurementConverter.ConvertMeasurements(
                sessionMeasurements, new TimeSpan(0, 15, 0), model, Session.Instance.Model.IsProLicense);
            foreach (Measurement m in measurements)
            {
                m.DeviceInstance = Session.Instance.Model.ConnectedDevice.DeviceDescription.SerialNumber;
            }
            var p = Header.GetPerson();
            // Appends to the readings the person already has, or starts a new list when the person
            // has none.
            p.Measurements = p.Measurements == null ?
                measurements.ToList() : p.Measurements.Concat(measurements).ToList();
            // Nothing is saved or announced when the person ends up with no readings.
            if (p.Measurements.Count > 0)
            {
                // Checked before UpdatePerson, so the flag reflects the model as it was before
                // saving.
                bool newPerson = !model.Persons.Exists(person => person.Id == p.Id);
                PersonExt.UpdatePerson(p);
                // Both state events carry the person id. The second one also carries whether the
                // person is new.
                new StateEventControl().RaiseStateEvent(StateCode.TonometerMeasurementsCopied, p.Id);
                new StateEventControl().RaiseStateEvent(StateCode.TONO_MEASUREMENTS_COPIED, p.Id, newPerson);
            }
        }

        public List<TonometerMeasurement> GetMeasurements()
        {
            // Returns only rows that are held by this handler, occupied and not deleted. A row
            // moved to another list belongs to that list's copy.
            return Measurements.Where(m => m.IsOccupied && m.IsNotDeleted &&
                m.HolderHandlerId == Id).Select(m => m.Measurement).ToList();
        }
    }
}
