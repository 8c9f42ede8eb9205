/*
 * Listens to a tonometer device and loads its data into the session model when it connects. On
 * connect it reads the serial number, device type and software version into a DeviceDescription,
 * checks the device clock, and stores a new ConnectedDevice. It then fetches all measurements and
 * keeps only those not yet attached to any person, raising state events along the way. The
 * constructor registers the listener and Init starts it. DetachFromDevice unregisters and disposes
 * the device registered at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmebex.Domain;
using Jalmebex.Event;
using Jalmebex.Tonometer;
using log4net;

namespace ZenneLix
{
    public class TonometerManager : TonometerListener
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TonometerManager));
        
        public ITonometerDevice Device { get; internal set; }

        private StateEventControl eventControl = new StateEventControl();

        /// <summary>
        /// The device that reports plug-in and unplug; a debug device set as Device doesn't replace it.
        /// </summary>
        private readonly ITonometerDevice usbDevice;

        public TonometerManager(ITonometerDevice device)
        {
            // Both start as the same device. Device can later be replaced, while usbDevice keeps
            // the listener registration.
            Device = usbDevice = device;
            Device.AddDeviceListener(this);
        }
        
        public void Init()
        {
            _log.Debug("Init");
            Device.StartListeners();
        }
        
        public void OnDeviceConnected()
        {
            _log.Info("Device connected");
            // Every connect switches Device back to the physical device, so the reads below never
            // go to a replacement device.
            Device = usbDevice;
            
            bool tooManyConnectedMeasurements = false;
            
            try
            {
                // Must run before LoadMeasurements, which reads the ConnectedDevice stored here.
                PrepareDeviceDescription();
                eventControl.RaiseStateEvent(StateCode.TonometerConnected);

                tooManyConnectedMeasurements = LoadMeasurements();
                eventControl.RaiseStateEvent(StateCode.TonometerAllMeasurementsLoaded);
            }
            catch (TonometerDeviceBadResponseException)
            {
                // On a bad response the model gets an empty ConnectedDevice with serial "".
                // Listeners then see connected, loaded and malfunctioned in that order, and any
                // measurements read before the failure are dropped.
                Session.Instance.Model.ConnectedDevice = new ConnectedDevice();
                Session.Instance.Model.ConnectedDevice.DeviceDescription = new DeviceDescription();
                Session.Instance.Model.ConnectedDevice.DeviceDescription.SerialNumber = "";
                eventControl.RaiseStateEvent(StateCode.TonometerConnected);
                eventControl.RaiseStateEvent(StateCode.TonometerAllMeasurementsLoaded);
                eventControl.RaiseStateEvent(StateCode.TonometerMalfunctioned);
            }
            catch (TonometerDeviceNotConnectedException)
            {
                
            }
            
            // Raised after the try block, so it follows the loaded event. It stays false whenever
            // either exception interrupts loading.
            if (tooManyConnectedMeasurements)
            {
                eventControl.RaiseStateEvent(StateCode.TooManyMeasurementsInConnectedDevice);
            }
        }

        private void PrepareDeviceDescription()
        {
            _log.Debug("PrepareDeviceDescription():");
            String serial = null;

            _log.Debug("Device.GetSerialNumber():");
            serial = Device.GetSerialNumber();

            // The device type is asked from the device only when the model's description has none.
            DeviceDescription deviceDescription = Session.Instance.Model.GetDeviceDescription(serial);

            if (deviceDescription.DeviceType == DeviceType.None)
            {
                deviceDescription.DeviceType = Device.GetDeviceType();
            }

            // A failed version read does not abort the connect: a bad response stores "", and a
            // lost connection keeps the previous value.
            try
            {
                deviceDescription.SoftwareVersion = Device.GetSoftwareVersion();
            }
            catch (TonometerDeviceBadResponseException)
            {
                deviceDescription.SoftwareVersion = "";
            }
            catch (TonometerDeviceNotConnectedException)
            {
                
            }

            ConnectedDevice connectedDevice = new ConnectedDevice();
            // True when the device clock was reset by UpdateTime.
            connectedDevice.TimeUpdated = UpdateTime();
            connectedDevice.DeviceDescription = deviceDescription;
            Session.Instance.Model.ConnectedDevice = connectedDevice;
            
            // Connecting a Pro device turns the model's Pro license on. Nothing here ever turns it
            // off.
            if (deviceDescription.DeviceType == DeviceType.JalmebexPro && !Session.Instance.Model.IsProLicense)
            {
                Session.Instance.Model.IsProLicense = true;
            }
        }

        /// <summary>
        /// Stores the full device list in AllMeasurements and keeps in Measurements only those no
        /// person already holds for this serial number. It returns whether the device holds more
        /// than 500 measurements: 501 gives true, 500 gives false.
        /// </summary>
        private bool LoadMeasurements()
        {
            bool tooManyConnectedMeasurements = false;
            
            ConnectedDevice connectedDevice = Session.Instance.Model.ConnectedDevice;

            List<TonometerMeasurement> tonometerMeasurements = Device.GetMeasurements();

            // connectedDevice and the model's ConnectedDevice are the same object at this point.
            Session.Instance.Model.ConnectedDevice.AllMeasurements = tonometerMeasurements;

            tooManyConnectedMeasurements = tonometerMeasurements.Count > 500;

            connectedDevice.Measurements = tonometerMeasurements.FindAll(
                m => { return !HasModelMeasurement(m, connectedDevice.DeviceDescription.SerialNumber); }); 

            return tooManyConnectedMeasurements;
        }

        /// <summary>
        /// Sets the device clock to PC time when it differs by more than 10 seconds in either
        /// direction, or when any step inside the try throws. A device 12 seconds behind is reset
        /// and returns true, while 8 seconds off returns false. If the set inside the try throws,
        /// the catch tries the set again, and a failure there propagates.
        /// </summary>
        private bool UpdateTime()
        {
            try
            {
                DateTime deviceDateTime = Device.GetDeviceDateTime();

                // Calculate in seconds, to avoid rounting issues
                if (Math.Abs((deviceDateTime - DateTime.Now).TotalSeconds) > 10)
                {
                    Device.SetDeviceDateTime(DateTime.Now);
                    return true;
                }
            }
            catch (Exception)
            {
                Device.SetDeviceDateTime(DateTime.Now);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Scans every person's measurements for one that IsOriginatedFrom this device measurement
        /// and serial number. The cost grows with all stored measurements, and it runs once per
        /// device measurement.
        /// </summary>
        public bool HasModelMeasurement(TonometerMeasurement tonometerMeasurement, String deviceInstance)
        {
            foreach (Person person in Session.Instance.Model.Persons)
            {
                if (person.Measurements != null)
                {
                    if (person.Measurements.FirstOrDefault(m => m.IsOriginatedFrom(tonometerMeasurement, deviceInstance)) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts from AllMeasurements against the current model, so the result drops as
        /// measurements are imported. It is 0 when nothing has been loaded.
        /// </summary>
        public int DeviceMeasurementsNotInModel()
        {
            List<TonometerMeasurement> allDeviceMeasurements = Session.Instance.Model.ConnectedDevice.AllMeasurements;

            if (allDeviceMeasurements == null)
            {
                return 0;
            }

            List<TonometerMeasurement> notInModelDeviceMeasurements = allDeviceMeasurements.FindAll(
                m =>
                {
                    return !HasModelMeasurement(m, Session.Instance.Model.ConnectedDevice.DeviceDescription.SerialNumber);
                });

            return notInModelDeviceMeasurements.Count;
        }

        public void OnDeviceDisconnected()
        {
            _log.Info("Device disconnected");

            // ConnectedDevice is cleared before the events, so handlers already see no device.
            Session.Instance.Model.ConnectedDevice = null;
            eventControl.RaiseStateEvent(StateCode.TonometerDisconnected);
            eventControl.RaiseStateEvent(StateCode.HideDeviceDataModifyPanel);
        }

        public void DetachFromDevice()
        {
            _log.Info("Detaching from device");
            // Uses usbDevice because it is the one the constructor registered this listener on,
            // even if Device was replaced.
            usbDevice.RemoveDeviceListener(this);
            usbDevice.Dispose();
        }

        /// <summary>
        /// Empties only the filtered Measurements list in place. AllMeasurements is untouched, so
        /// DeviceMeasurementsNotInModel still counts those entries.
        /// </summary>
        public void ClearMeasurements()
        {
            _log.Info("Clearing measurements");
            
            List<TonometerMeasurement> measurements = Session.Instance.Model.ConnectedDevice.Measurements;

            if (measurements != null)
            {
                measurements.Clear();
            }
        }
    }
}
