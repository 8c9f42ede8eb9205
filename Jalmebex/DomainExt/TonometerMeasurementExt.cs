/*
 * Wraps one tonometer measurement as a row of a two-eye list, putting its pressure in the left or
 * right column by eye and preparing localized date and time texts. Static factories pad the list
 * with empty placeholder rows to at least eleven and flag the first row of each date to show it.
 * Editing a column moves the measurement's eye to follow it, a deleted row ignores edits, and
 * Reset restores the measured column and the holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmebex.Domain;
using Jalmebex.DomainExt;
using Kinet;
using Jalmebex.Util;
using System.Collections.ObjectModel;

namespace Jalmebex.DomainExt
{
    public class TonometerMeasurementExt : DomainExt
    {
        /// <summary>
        /// Smallest row count that CreateMeasurements and EmptyMeasurements produce from a non-null
        /// source; shorter lists are padded with placeholders.
        /// </summary>
        private const int MinItemCount = 11;
        private Localizer localizer = new Localizer();
        private bool deleted = false;

        /// <summary>
        /// Placeholder row: it has no Measurement, so IsValidMeasurement is false and its Date is
        /// the empty string.
        /// </summary>
        public TonometerMeasurementExt()
        {
            IsOccupied = false;
            Date = "";
        }

        public TonometerMeasurementExt(TonometerMeasurement measurement)
        { 
            Measurement = measurement;
            IsOccupied = true;
            IsDeleted = false;

            DateTime datetime = Measurement.MeasurementTime;

            // The prefix is worked out against today's date here and again only when the localizer
            // changes, so a row does not move from today to yesterday on its own.
            Date = DatePrefix(datetime) + datetime.ToString("ddd d.M.yyyy", localizer.CultureInfo.DateTimeFormat);
            Time = datetime.ToString("HH:mm");
            Id = Measurement.Id;

            // Only the measured eye's column gets the pressure; RightEyeOriginal records which
            // side that was so Reset can bring a moved value back.
            if (Measurement.Eye == Domain.Eye.Left)
            {
                LeftEyeValue = Option<float>.Some(Measurement.Pressure);
                RightEyeValue = Option<float>.Empty;
                RightEyeOriginal = false;
            }
            else
            {
                RightEyeValue = Option<float>.Some(Measurement.Pressure);
                LeftEyeValue = Option<float>.Empty;
                RightEyeOriginal = true;
            }
            Level = measurement.Level;

            // Rebuilds the date text in the new culture and notifies, since Date itself raises no
            // change notice.
            localizer.PropertyChanged += (s, e) =>
            {
                Date = DatePrefix(datetime) + datetime.ToString("ddd d.M.yyyy", localizer.CultureInfo.DateTimeFormat);
                OnPropertyChanged("Date");
            };
        }

        private string DatePrefix(DateTime datetime)
        {
            if (datetime.Date.Equals(DateTime.Today.Date))
            {
                return localizer["today"] + " ";
            }
            else if (datetime.Date.Equals(DateTime.Today.Date.AddDays(-1)))
            {
                return localizer["yesterday"] + " ";
            }
            return "";
        }

        public static ObservableCollection<TonometerMeasurementExt> EmptyMeasurements()
        {
            return new ObservableCollection<TonometerMeasurementExt>(Enumerable.Range(0, MinItemCount).Select(i => { return new TonometerMeasurementExt(); }));
        }

        public static ObservableCollection<TonometerMeasurementExt> CreateMeasurements(IEnumerable<TonometerMeasurement> measurements)
        {
            if (measurements == null)
            {
                return new ObservableCollection<TonometerMeasurementExt>();
            }

            var result = measurements.Select(m => new TonometerMeasurementExt(m));
            
            // For example, 4 measurements get 7 placeholders appended for 11 rows, and 15
            // measurements get none. A null source gives an empty collection with no placeholders.
            if (result.Count() < MinItemCount)
            {
                result = result.Concat(Enumerable.Range(0, MinItemCount - result.Count()).Select(i => { return new TonometerMeasurementExt(); }));
            }
            return MarkVisibleDates(new ObservableCollection<TonometerMeasurementExt>(result));
        }

        private static ObservableCollection<TonometerMeasurementExt> MarkVisibleDates(ObservableCollection<TonometerMeasurementExt> values)
        {
            // For each distinct date text, the first row in list order gets ShowDate and later
            // rows of that date keep false. All placeholders share the empty date, so the first
            // placeholder is flagged too.
            values.Select(x => x.Date).Distinct().ToList().ForEach(date => values.First(y => y.Date.Equals(date)).ShowDate = true);
            return values;
        }

        public bool IsOccupied { get; set; }

        public bool IsDeleted
        {
            get
            {
                return deleted;
            }
            set
            {
                deleted = value;
                OnPropertyChanged("IsDeleted");
                OnPropertyChanged("IsNotDeleted");
            }
        }
        public bool IsNotDeleted { get { return !IsDeleted; } }

        #region Database values
        public long? Id { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public int Level { get; set; }
        #endregion

        private Option<float> leftEyeValue;
        private Option<float> rightEyeValue;
        private long holderHandlerId;

        /// <summary>
        /// OwnerHandlerId carries no change notice; Reset copies it into HolderHandlerId, which
        /// does notify.
        /// </summary>
        public long OwnerHandlerId { get; set; }
        public long HolderHandlerId
        {
            get
            {
                return holderHandlerId;
            }
            set
            {
                holderHandlerId = value;
                OnPropertyChanged("HolderHandlerId");
            }
        }
        public bool ShowDate { get; set; }
        public bool RightEyeOriginal { get; set; }

        public bool IsValidMeasurement { get { return Measurement != null && Measurement.IsValidMeasurement; } }

        /// <summary>
        /// Ignored while deleted. Otherwise a value sets the measurement's eye to Left and an empty
        /// option sets it to Right, so the eye follows the side last given a value; LeftEye is
        /// notified as its text derives from this.
        /// </summary>
        public Option<float> LeftEyeValue
        {
            get
            {
                return leftEyeValue;
            }
            set
            {
                if (IsNotDeleted)
                {
                    leftEyeValue = value;
                    if (value.IsNotEmpty)
                    {
                        Measurement.Eye = Domain.Eye.Left;
                    }
                    else
                    {
                        Measurement.Eye = Domain.Eye.Right;
                    }
                    OnPropertyChanged("LeftEyeValue");
                    OnPropertyChanged("LeftEye");
                }
            }
        }

        /// <summary>
        /// Mirror of LeftEyeValue: a value makes the eye Right, an empty option makes it Left.
        /// </summary>
        public Option<float> RightEyeValue
        {
            get
            {
                return rightEyeValue;
            }
            set
            {
                if (IsNotDeleted)
                {
                    rightEyeValue = value;
                    if (value.IsNotEmpty)
                    {
                        Measurement.Eye = Domain.Eye.Right;
                    }
                    else
                    {
                        Measurement.Eye = Domain.Eye.Left;
                    }
                    OnPropertyChanged("RightEyeValue");
                    OnPropertyChanged("RightEye");
                }
            }
        }

        /// <summary>
        /// Text of the right column when it has a value, otherwise that of the left column, which
        /// may be empty.
        /// </summary>
        public string EitherEye { get { return RightEyeValue.IsNotEmpty ? RightEye : LeftEye; } }

        /// <summary>
        /// When the measured side was emptied, its value is moved back: a left reading moved to the
        /// right column is copied back left and the right is cleared. Both go through the setters,
        /// so a deleted row keeps its columns. The holder then returns to the owner.
        /// </summary>
        public void Reset()
        {
            if (RightEyeOriginal && RightEyeValue.IsEmpty)
            {
                RightEyeValue = LeftEyeValue;
                LeftEyeValue = Option<float>.Empty;
            }
            else if(!RightEyeOriginal && LeftEyeValue.IsEmpty)
            {
                LeftEyeValue = RightEyeValue;
                RightEyeValue = Option<float>.Empty;
            }
            HolderHandlerId = OwnerHandlerId;
        }

        public string LeftEye
        {
            get
            {
                return MakePressureText(LeftEyeValue);
            }
        }

        public string RightEye
        {
            get
            {
                return MakePressureText(RightEyeValue);
            }
        }

        public string Pressure
        {
            get
            {
                return MakePressureText(Opt.make<float>(Measurement.Pressure));
            }
        }

        /// <summary>
        /// An empty option gives an empty string. For JalmebexOne and JalmebexHome devices without
        /// a pro license the text comes from TonometerMeasurementConverter.GetPressureText,
        /// otherwise it is the plain number. Reads Measurement.Device, so a non-empty value needs a
        /// Measurement.
        /// </summary>
        protected string MakePressureText(Option<float> pressure)
        {
            if (pressure.IsEmpty)
            {
                return "";
            }
            else
            {
                if ((Measurement.Device == DeviceType.JalmebexOne || Measurement.Device == DeviceType.JalmebexHome) &&
                    !ZenneLix.Session.Instance.Model.IsProLicense)
                {
                    return TonometerMeasurementConverter.GetPressureText(pressure.Value, false);
                }
                else
                {
                    return pressure.Value.ToString();
                }
            }
        }

        public TonometerMeasurement Measurement { get; set; }
    }
}
