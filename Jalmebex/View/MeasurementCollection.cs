/*
 * Wraps a list of domain measurements in observable MeasurementExt items for a ListView, and keeps
 * Originals and the wrappers in step when items are added or removed. Items start out ordered by
 * TimestampWithId. MarkDates flags the first item of each calendar day through ShowDate.
 */
using Jalmebex.DomainExt;
using ZenneLix;
using Jalmebex.Domain;
using Kinet;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Jalmebex.View
{
    using System.Collections.Generic;

    public class MeasurementCollection : ObservableCollection<MeasurementExt>
    {
        /// <summary>
        /// When a list is passed in, this is that same list, so adding and removing here also
        /// changes the caller's list.
        /// </summary>
        public List<Jalmebex.Domain.Measurement> Originals  { get;set; }
        public ListView Owner { get;set; }

        public MeasurementCollection(List<Jalmebex.Domain.Measurement> originals, ListView owner) {
            if (originals == null) originals = new List<Domain.Measurement>();
            this.Originals = originals;
            // The wrappers get the owner parameter directly because the Owner property is assigned
            // only after this line.
            this.Originals.Select(m => new MeasurementExt(m, owner)).OrderBy(m => m.TimestampWithId).ToList().ForEach(item => Add(item));
            MarkDates();
            this.Owner = owner;
        }

        /// <summary>
        /// When set, MarkDates looks only at JalmebexPro items; the other items keep whatever
        /// ShowDate they already had.
        /// </summary>
        public bool ProOnly { get; set; }

        public void MarkDates()
        {
            if (Count > 0)
            {
                // Sorts by Timestamp rather than using collection order, so items appended
                // unsorted are still marked correctly.
                var ordered = this.OrderBy(m => m.Timestamp);
                MeasurementExt prev = null;
                foreach (var m in ordered)
                {
                    if (!ProOnly || m.Device == DeviceType.JalmebexPro)
                    {
                        if (prev == null)
                        {
                            m.ShowDate = true;
                        }
                        else
                        {
                            // Example: items at Mon 09:00, Mon 15:00 and Tue 08:00 get true, false
                            // and true.
                            if (m.Timestamp.Date.CompareTo(prev.Timestamp.Date) > 0)
                                m.ShowDate = true;
                            else
                                m.ShowDate = false;
                        }
                        prev = m;
                    }
                }
            }
        }

        public MeasurementExt CreateAndAddMeasurement()
        {
            var id = Session.Instance.Model.GetNextId();
            var m = new Jalmebex.Domain.Measurement()
            {
                Id = id,
                TimeOfMeasurement = DateTime.Now,
                Device = DeviceType.None,
                RightEyePressureMin = Option<float?>.Empty,
                RightEyePressureMax = Option<float?>.Empty,
                LeftEyePressureMin = Option<float?>.Empty,
                LeftEyePressureMax = Option<float?>.Empty
            };
            var item = new MeasurementExt(m, Owner);
            Originals.Add(m);
            this.Add(item);
            // Runs after Add and before the new item is selected, so it clears every other
            // selection without undoing the new one.
            ClearAll();
            item.IsSelected = true;
            item.IsInEditMode = true;
            // The new item sits unsorted at the end of the collection, and this flag marks it for
            // later placement.
            item.NeedsSorting = true;
            return item;
        }

        public void RemoveMeasurements(IEnumerable<MeasurementExt> measurements)
        {
            // Copies first, so a source tied to this collection is not enumerated while items are
            // being removed.
            var copy = measurements.ToList();
            copy.ForEach(m =>
            {
                m.IsInEditMode = false;
                Remove(m); 
                Originals.Remove(m.Measurement); 
            });
            // Reruns because removing the first item of a day leaves the flags of that day's
            // remaining items stale.
            MarkDates();
        }


        public void SetCctAdjustment(bool enabled, PersonExt person)
        {
            foreach (var m in this)
            {
                m.SetCctAdjustment(enabled, person);
            }
        }

        private void ClearAll()
        {
            this.Where(m => m.IsSelected).ToList().ForEach(m => m.IsSelected = false);
            this.Where(m => m.IsInEditMode).ToList().ForEach(m => m.IsInEditMode = false);
        }
    }
}
