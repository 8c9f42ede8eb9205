/*
 * Wraps a Measurement as a row of a WPF list view: it exposes the measurement's time, device and
 * per-eye pressure as bindable text and raises change notifications when edits or a language
 * change alter them. Pressures are shown from a second measurement that is either the original or
 * one adjusted for cornea thickness by SetCctAdjustment, while edits write the original. Date and
 * time edits set NeedsSorting and record the old date text. Several edits ask the owner to redraw
 * its canvas through ExecUpdateCanvas, which queues the UpdateCanvas callback on the owner's
 * dispatcher. Rows sort by timestamp and then id through CompareTo.
 */
using System;
using Jalmebex.Domain;
using Jalmebex.Util;
using Kinet;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ZenneLix;
using System.Linq;
using System.Windows.Threading;

namespace Jalmebex.DomainExt
{
    public class MeasurementExt : DomainExt, IComparable
    {
        /// <summary>
        /// Shared by all instances; each row subscribes to it in the constructor and formats dates
        /// with its culture.
        /// </summary>
        public static Localizer localizer = new Localizer();

        /// <summary>
        /// Static and shared by every row; only the None label is localized, and each row's
        /// language handler rewrites that entry.
        /// </summary>
        public static IDictionary<DeviceType, string> Devices = new Dictionary<DeviceType, string>()
        {
            {DeviceType.None, localizer["unknown"]},
            {DeviceType.JalmebexPro, "PRO"},
            {DeviceType.JalmebexOne, "ONE"},
            {DeviceType.Jalmebex, "Jalmebex"},
            {DeviceType.Nct, "NCT"},
            {DeviceType.Gat, "GAT"},
            {DeviceType.JalmebexHome, "HOME"},
        };

        /// <summary>
        /// The measurement as loaded; every setter here writes to it.
        /// </summary>
        Measurement m;
        /// <summary>
        /// Same object as m unless SetCctAdjustment has swapped in an adjusted measurement; display
        /// pressures and Shape read it.
        /// </summary>
        Measurement adjustedMeasurement;

        bool showDate;
        bool isInEditMode;
        bool isSelected;

        public MeasurementExt(Measurement value, ListView owner)
        {
            this.m = value;
            adjustedMeasurement = m;

            this.Shape = new ShapeHelper(adjustedMeasurement);

            // Each instance listens to the shared static localizer through a weak event, so rows
            // of a list that was reloaded can be collected.
            PropertyChangedEventManager.AddHandler(localizer, (s, e) =>
                {
                    // The empty property name registers this handler for every property change of
                    // the localizer; each change re-announces the texts that depend on language.
                    OnPropertyChanged("Date");
                    OnPropertyChanged("DateEditable");

                    // Rewrites the shared None label before DeviceName is announced, so the row
                    // reads the new text.
                    Devices[DeviceType.None] = localizer["unknown"];
                    OnPropertyChanged("DeviceName");

                    OnPropertyChanged("LeftEyeDeviceAttitude");
                    OnPropertyChanged("RightEyeDeviceAttitude");
                    OnPropertyChanged("DateAndDeviceOrderer");
                }, String.Empty);

            // ExecUpdateCanvas needs Owner for its dispatcher.
            Owner = owner;
        }

        public void SetCctAdjustment(bool enabled, PersonExt person)
        {
            // Only the three listed device types have an adjusted form; for any other type this
            // method does nothing, not even a redraw.
            switch (Device)
            {
                case DeviceType.JalmebexPro:
                case DeviceType.JalmebexOne:
                case DeviceType.JalmebexHome:
                    if (enabled)
                    {
                        // person is read only when enabled; the adjustment uses both eyes' cornea
                        // thickness and the licence type.
                        adjustedMeasurement = TonometerMeasurementConverter.ConvertToCctAdjustedMeasurement(
                            m, person.LeftCorneaThickness, person.RightCorneaThickness, Session.Instance.Model.IsProLicense);
                    }
                    else
                    {
                        adjustedMeasurement = m;
                    }
                    // Shape is rebuilt from whichever measurement is now in use.
                    Shape = new ShapeHelper(adjustedMeasurement);

                    OnPropertyChanged("LeftEyePressureText");
                    OnPropertyChanged("RightEyePressureText");
                    // While DeviceChanged is set the redraw is skipped; nothing in this class
                    // clears that flag.
                    if (!DeviceChanged)
                        ExecUpdateCanvas();
                    break;
            }
        }

        public long Id
        {
            get
            {
                // Value throws InvalidOperationException for a measurement without an id.
                return m.Id.Value;
            }
        }

        public bool DeviceChanged { get; set; }
        public bool NeedsSorting { get; set; }

        public DeviceType Device
        {
            get
            {
                return m.Device;
            }
            set
            {
                m.Device = value;
                OnPropertyChanged("IsEditable");
                OnPropertyChanged("IsPressureEditable");
                OnPropertyChanged("IsSelectedAndPressureNotEditable");
                OnPropertyChanged("RightEyePressureText");
                OnPropertyChanged("LeftEyePressureText");
                OnPropertyChanged("DeviceName");
                // Once set, this suppresses canvas redraws from the pressure setters and
                // SetCctAdjustment.
                DeviceChanged = true;
            }
        }

        public IDictionary<DeviceType, string> EditableDevices
        {
            get
            {
                // Builds a new dictionary on each read, without the three types whose rows are
                // never editable (see IsEditable).
                return Devices
                    .Where(pair => pair.Key != DeviceType.JalmebexOne && pair.Key != DeviceType.JalmebexPro && pair.Key != DeviceType.JalmebexHome)
                    .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        public string DeviceName
        {
            // Throws KeyNotFoundException for a device type not in Devices.
            get { return Devices[Device]; }
        }

        public string Measurer
        {
            get
            {
                return m.Measurer;
            }
            set
            {
                m.Measurer = value;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return m.TimeOfMeasurement;
            }
            set
            {
                m.TimeOfMeasurement = value;
            }
        }

        public string TimestampWithId
        {
            get
            {
                // Sortable key: the timestamp as year-month-day hour:minute:second followed by the
                // id right-aligned in ten characters, so id 42 adds eight spaces then "42" and a
                // missing id adds ten spaces. CompareTo orders rows by this text.
                return m.TimeOfMeasurement.ToString("yyyy-MM-dd HH:mm:ss") + m.Id.ToString().PadLeft(10);
            }
        }

        public string RightEyeDescription
        {
            get
            {
                return this.m.RightEyeDescription;
            }

            set
            {
                this.m.RightEyeDescription = value;
            }
        }

        public string LeftEyeDescription
        {
            get
            {
                return this.m.LeftEyeDescription;
            }

            set
            {
                this.m.LeftEyeDescription = value;
            }
        }

        public DeviceAttitude LeftEyeDeviceAttitude
        {
            get
            {
                return this.m.LeftEyeDeviceAttitude;
            }
        }

        public DeviceAttitude RightEyeDeviceAttitude
        {
            get
            {
                return this.m.RightEyeDeviceAttitude;
            }
        }

        public string Year
        {
            get
            {
                return this.Timestamp.ToString("yyyy");
            }
        }

        public string Date
        {
            get
            {
                // Short weekday name, then day and month without zero padding, in the localizer's
                // culture.
                return this.Timestamp.ToString("ddd d.M.", localizer.CultureInfo);
            }
        }

        /// <summary>
        /// Date text from before the first date change made while NeedsSorting was false; later
        /// changes leave it as it is.
        /// </summary>
        public string OldDate { get; set; }

        public DateTime DateEditable
        {
            get
            {
                return this.Timestamp.Date;
            }

            set
            {
                if (!NeedsSorting)
                    OldDate = Date;

                // Keeps the old hour and minute on the new day and drops the seconds: an old time
                // of 14:35:20 becomes 14:35:00 on the chosen day. Any time of day in value is
                // added as well.
                Timestamp = value.AddHours(Timestamp.Hour).AddMinutes(Timestamp.Minute);
                OnPropertyChanged("Timestamp");
                OnPropertyChanged("Date");
                OnPropertyChanged("Year");
                OnPropertyChanged("DateAndDeviceOrderer");
                OnPropertyChanged("DateEditableString");

                NeedsSorting = true;
                ExecUpdateCanvas();
            }
        }

        public string DateEditableString
        {
            get
            {
                // General date and time format of the localizer's culture; the setter uses only
                // the date part of what is typed.
                return this.Timestamp.ToString(localizer.CultureInfo);
            }
           set
            {
                if (!NeedsSorting)
                    OldDate = Date;

                // Parse throws FormatException on unreadable text. The typed time is discarded and
                // the old hour and minute kept, so changes are announced only when the resulting
                // timestamp differs.
                var d = DateTime.Parse(value, localizer.CultureInfo).Date.AddHours(Timestamp.Hour).AddMinutes(Timestamp.Minute);
                if (d != Timestamp)
                {
                    Timestamp = d;
                    OnPropertyChanged("DateEditableString");
                    OnPropertyChanged("Timestamp");
                    OnPropertyChanged("Date");
                    OnPropertyChanged("Year");
                    OnPropertyChanged("DateAndDeviceOrderer");
                    NeedsSorting = true;
                }
            }
        }

        public string DateAndDeviceOrderer
        {
            get
            {
                // Zero-padded year.month.day, which sorts as text in date order and carries no
                // time.
                return Timestamp.ToString("yyyy.MM.dd");
            }
        }

        public string Time
        {
            get
            {
                // Text that failed time validation is kept and shown as typed, in place of the
                // stored time.
                if (Measurement.UnformattedTimeofMeasurement != null)
                    return Measurement.UnformattedTimeofMeasurement;

                return Timestamp.ToString("HH:mm");
            }

            set
            {
                // A valid time clears the kept text and replaces the time of day; an invalid one
                // is kept as text and leaves Timestamp as it was. Both mark the row for sorting.
                if (Internationalization.IsValidTime(value))
                {
                    Measurement.UnformattedTimeofMeasurement = null;
                    // Timestamp.Date drops the old time, seconds included, before the parsed time
                    // is added.
                    Timestamp = Timestamp.Date + Internationalization.ParseTime(value);
                    NeedsSorting = true;
                }
                else
                {
                    Measurement.UnformattedTimeofMeasurement = value;
                    NeedsSorting = true;
                }

                OnPropertyChanged("Timestamp");
                OnPropertyChanged("Time");
                OnPropertyChanged("HasValidTime");
            }
        }

        public bool HasValidTime
        {
            get
            {
                return Measurement.UnformattedTimeofMeasurement == null;
            }
        }

        public bool ShowDate
        {
            get
            {
                return this.showDate;
            }

            set
            {
                this.showDate = value;
                this.OnPropertyChanged("ShowDate");
            }
        }

        public bool IsInEditMode
        {
            get
            {
                return this.isInEditMode;
            }

            set
            {
                // Acts only on a real change, so setting the same value raises nothing and queues
                // no redraw.
                if (this.isInEditMode != value)
                {
                    this.isInEditMode = value;
                    OnPropertyChanged("IsEditable");
                    OnPropertyChanged("IsPressureEditable");
                    OnPropertyChanged("IsSelectedAndPressureNotEditable");
                    OnPropertyChanged("IsInEditMode");
                    OnPropertyChanged("IsSelected");
                    ExecUpdateCanvas();
                }
            }
        }

        public bool IsEditable
        {
            get
            {
                // Measurements of the three listed device types can't be edited even in edit mode;
                // IsPressureEditable uses the same test, and IsSelectedAndPressureNotEditable its
                // opposite within edit mode.
                return IsInEditMode && Device != DeviceType.JalmebexOne && Device != DeviceType.JalmebexPro && Device != DeviceType.JalmebexHome;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsPressureEditable
        {
            get
            {
                return IsInEditMode && Device != DeviceType.JalmebexOne && Device != DeviceType.JalmebexPro && Device != DeviceType.JalmebexHome;
            }
        }

        public bool IsSelectedAndPressureNotEditable
        {
            get
            {
                return IsInEditMode && (Device == DeviceType.JalmebexOne || Device == DeviceType.JalmebexPro || Device == DeviceType.JalmebexHome);
            }
        }

        public string RightEyePressureText
        {
            get
            {
                // In edit mode the field shows the raw minimum of the original measurement, empty
                // when absent, so the user edits the stored number rather than the adjusted,
                // formatted text.
                if (IsEditable)
                {
                    if (m.RightEyePressureMin.IsNotEmpty)
                        return m.RightEyePressureMin.Value.ToString();
                    return "";
                }
                else
                {
                    // Outside edit mode the text comes from the converter, using the measurement
                    // in use, which may be the adjusted one.
                    return TonometerMeasurementConverter.GetPressureText(
                        adjustedMeasurement.Device,
                        Session.Instance.Model.IsProLicense,
                        adjustedMeasurement.RightEyePressure,
                        adjustedMeasurement.RightEyePressureMin,
                        adjustedMeasurement.RightEyePressureMax);
                }
            }
            set
            {
                // Only the minimum of the original measurement is written, parsed
                // culture-neutrally; the left eye works the same way.
                m.RightEyePressureMin = Option<float?>.Some(Internationalization.ParseFloatNeutral(value));
                if (!DeviceChanged)
                    ExecUpdateCanvas();
            }
        }

        public string LeftEyePressureText
        {
            get
            {
                if (IsEditable)
                {
                    if (m.LeftEyePressureMin.IsNotEmpty)
                        return m.LeftEyePressureMin.Value.ToString();
                    return "";
                }
                else
                {
                    return TonometerMeasurementConverter.GetPressureText(
                        adjustedMeasurement.Device,
                        Session.Instance.Model.IsProLicense,
                        adjustedMeasurement.LeftEyePressure,
                        adjustedMeasurement.LeftEyePressureMin,
                        adjustedMeasurement.LeftEyePressureMax);
                }
            }
            set
            {
                m.LeftEyePressureMin = Option<float?>.Some(Internationalization.ParseFloatNeutral(value));
                if (!DeviceChanged)
                    ExecUpdateCanvas();
            }
        }

        public Action UpdateCanvas { get; set; }

        public void ExecUpdateCanvas()
        {
            // Queues the callback at ContextIdle priority, so it runs after pending binding,
            // layout and render work rather than inside the setter. Each call queues one run, and
            // nothing happens while UpdateCanvas is null.
            if (UpdateCanvas != null)
                Owner.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, UpdateCanvas);
        }

        public int CompareTo(object obj)
        {
            // obj must be a MeasurementExt; the cast throws otherwise.
            MeasurementExt me = (MeasurementExt)obj;
            return TimestampWithId.CompareTo(me.TimestampWithId);
        }

        public ShapeHelper Shape { get; set; }

        /// <summary>
        /// Set from the list view given to the constructor; ExecUpdateCanvas uses its Dispatcher.
        /// </summary>
        public DependencyObject Owner { get; set; }

        public Measurement Measurement
        {
            get
            {
                return this.m;
            }
        }
    }
}
