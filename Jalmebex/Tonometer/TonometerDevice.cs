/*
 * Talks to a USB tonometer through a device controller by sending command codes and parsing
 * replies framed as '#', a length byte, an echo of the command and an ASCII payload. A message
 * thread hosts a notification window for attach and detach notices. The attach and detach handlers
 * connect or disconnect the controller and queue an event, and a second thread drains that queue
 * every 100 ms and notifies the registered listeners. When the session model is in TA01 mode,
 * getters return fixed or session values, setters return at once, and GetMeasurements returns an
 * empty list.
 */
namespace Jalmebex.Tonometer {
	using System.Text;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Windows;
	using System.Windows.Forms;
	using Jalmebex.Domain;
	using Jalmebex.Event;
	using WinUSBDevice;
	using WinUSBDeviceAPI;
	using ZenneLix;

	public class TonometerDevice : WinUSBNotifyDevice, IDisposable, ITonometerDevice {
		public const int MSG_LEN = 64;
		/// <summary>
		/// Device interface class handed to the notification window so it reports arrival and
		/// removal for matching devices.
		/// </summary>
		private Guid classGuid = new Guid(
			0x3068819B,
			0x5537,
			0x4a89,
			0xBA, 0x75, 0x0A, 0x44, 0xAF, 0x4F, 0x23, 0x02
		);

		private IIdGenerator idGenerator;
		private ProgressUpdateEventControl progressUpdateControl = new ProgressUpdateEventControl();
		private StateEventControl eventControl = new StateEventControl();

		private bool isDisposed = false;
		private List<TonometerListener> deviceListeners;
		/// <summary>
		/// Shared between the attach/detach handlers and ListenerEventSender; every access locks
		/// the queue itself.
		/// </summary>
		private Queue<DeviceListenerEvent> deviceListenerEvents;

		/// <summary>
		/// Last type parsed from the serial number; GetMeasurements reads this field right after
		/// GetDeviceType has refreshed it.
		/// </summary>
		private Domain.DeviceType deviceType;

		private WinUSBNotificationWindow notificationWindow;
		private Thread messagingThread;
		private Thread listenerThread;

		public ITonometerDeviceController DeviceController { get; set; }

		public TonometerDevice(IIdGenerator idGenerator) {
			this.idGenerator = idGenerator;

			this.DeviceController = new TonometerDeviceController(null);
			this.deviceListeners = new List<TonometerListener>();
			this.deviceListenerEvents = new Queue<DeviceListenerEvent>();
		}

		public void StartListeners() {
			// Start message pump to catch WM_DEVICECHANGE messages
			this.messagingThread = new Thread(new ThreadStart(
				this.MessagingThread
			));
			this.messagingThread.Start();

			// Check if jalmebex is already connected
			if (this.DeviceController.IsConnected) {
				// Covers a device that was plugged in before listening began: listeners still
				// receive a Connected event.
				this.OnDeviceAttach();
			}
		}

		/***
		 * GETTER METHODS
		 */
		public virtual DeviceType GetDeviceType() {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to apply certain result.
				return DeviceType.JalmebexPro;
			}
			// The device type is encoded in the sixth character of the serial number, so this
			// costs a serial-number round trip each call.
			this.deviceType = TonometerDevice.ParseDeviceTypeFromSerialNumber(this.GetSerialNumber());
			return this.deviceType;
		}

		public virtual string GetSerialNumber() {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to apply certain result.
				string returnString = Session.Instance.Model.TA01SerialNumber;
				return returnString;
			}
			byte[] data;
			this.DeviceController.SendCommand(TonometerCommands.GetSerialNumber);
			data = this.DeviceController.ReceiveCommandResponse();
			// Accepts four digits, two letters and three digits, for example "0123XB456", whose
			// sixth character 'B' maps to JalmebexPro.
			return ParseCommandResponse(TonometerCommands.GetSerialNumber, @"\d{4}[a-zA-Z]{2}\d{3}", data);
		}

		public virtual string GetSoftwareVersion() {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to apply certain result.
				return "0.0.0";
			}
			this.DeviceController.SendCommand(TonometerCommands.GetSoftwareVersion);
			// The four-digit payload becomes major.minor: "0312" gives "3.12", and "0012" trims to
			// an empty major that PadLeft turns into "0", giving "0.12".
			return TonometerDevice.FormatSoftwareVersion(
				TonometerDevice.ParseCommandResponse(TonometerCommands.GetSoftwareVersion, @"\b\d{4}\b", this.DeviceController.ReceiveCommandResponse())
			);
		}

		public virtual DateTime GetDeviceDateTime() {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to apply certain result.
				return DateTime.Now;
			}
			this.DeviceController.SendCommand(TonometerCommands.GetDateTime);
			string dateTime = ParseCommandResponse(TonometerCommands.GetDateTime, @"^(\d{4}|\d{2})(-\d{2}-\d{2} \d{2}:\d{2}:\d{2})$", this.DeviceController.ReceiveCommandResponse());

			// The anchored pattern yields 19 characters for a four-digit year and 17 for a
			// two-digit one; prefixing "20" makes the short form 19 characters so
			// ParseDeviceDateTime's fixed offsets line up.
			if (dateTime.Length < 18)   // '0-9-dd-hh-mm-ss' case
				dateTime = "20" + dateTime;

			return ParseDeviceDateTime(dateTime);
		}

		/***
		 * SETTER METHODS
		 */

		public virtual void ResetDevice() {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to do nothing.
				return;
			}
			this.DeviceController.SendCommand(TonometerCommands.ResetDevice);
			// The reply is read but not checked before the connection is dropped.
			this.DeviceController.ReceiveCommandResponse();
			this.DeviceController.Disconnect();
		}

		public virtual void SetDeviceDateTime(DateTime newDateTime) {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to do nothing.
				return;
			}
			// The invariant culture keeps the separators as '-' and ':' whatever the user's locale
			// is, matching the layout ParseDeviceDateTime reads back.
			this.DeviceController.SendCommand(
				TonometerCommands.SetDateTime,
				string.Format(CultureInfo.InvariantCulture,
					"{0:yyyy-MM-dd HH:mm:ss}", newDateTime
				)
			);

			// Clear out the ACK
			TonometerDevice.ParseCommandResponse(TonometerCommands.SetDateTime, "^ACK$", this.DeviceController.ReceiveCommandResponse());
		}

		public virtual void UpdateDeviceSoftware(string softwareData) {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to do nothing.
				return;
			}

			// update progress
			progressUpdateControl.RaiseProgressUpdateEvent(0);

			this.DeviceController.SendCommand(TonometerCommands.UpdateDeviceSoftware);
			// The device must acknowledge update mode before any data line is sent; any other
			// reply throws and aborts the update.
			TonometerDevice.ParseCommandResponse(TonometerCommands.UpdateDeviceSoftware, "^ACK$|OK", this.DeviceController.ReceiveCommandResponse());

			int i = 0;
			// Walks the text line by line: every line, the last included, must end in "\r\n",
			// since the slice ends at the next '\r' and i jumps past the next '\n'.
			while (i < softwareData.Length) {
				string hexLine = softwareData.Substring(i, softwareData.IndexOf("\r", i) - i);
				i = softwareData.IndexOf("\n", i) + 1;

				// The first character is replaced by ';' and the rest is read as hex pairs, so a
				// 5-character line such as ":10AB" becomes the 3 bytes ';', 0x10, 0xAB.
				byte[] lineBytes = new byte[(hexLine.Length - 1) / 2 + 1];
				lineBytes[0] = Encoding.ASCII.GetBytes(new char[] { ';' })[0];

				int x;
				for (x = 1; x < hexLine.Length; x += 2)
					lineBytes[1 + (x - 1) / 2] = Convert.ToByte(hexLine.Substring(x, 2), 16);

				this.DeviceController.SendCommand(TonometerCommands.UpdateDeviceSoftware, lineBytes);
				TonometerDevice.ParseCommandResponse(TonometerCommands.UpdateDeviceSoftware, "^ACK$|OK", this.DeviceController.ReceiveCommandResponse());

				// update progress
				progressUpdateControl.RaiseProgressUpdateEvent(i * 80 / softwareData.Length);
			}

			// update progress
			progressUpdateControl.RaiseProgressUpdateEvent(80);

			this.DeviceController.SendCommand(TonometerCommands.setUpdate2);
			TonometerDevice.ParseCommandResponse(TonometerCommands.setUpdate2, "^ACK$|OK", this.DeviceController.ReceiveCommandResponse());

			// The reset disconnects the controller, so the loop below waits until the device
			// reports connected again.
			this.ResetDevice();

			// await restart
			int percentage = 80;
			// Blocks until reconnection, polling every 400 ms; progress rises one point per poll
			// from 80 and stays at 100 after 20 polls.
			while (!this.DeviceController.IsConnected) {
				progressUpdateControl.RaiseProgressUpdateEvent(percentage);
				Thread.Sleep(400);
				if (percentage < 100) percentage++;
			}
		}

		public virtual void ClearMeasurements() {
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to do nothing.
				return;
			}
			this.DeviceController.SendCommand(TonometerCommands.ClearMeasurementData);
			TonometerDevice.ParseCommandResponse(TonometerCommands.ClearMeasurementData, "^ACK$", this.DeviceController.ReceiveCommandResponse());

			// raise event
			this.eventControl.RaiseStateEvent(StateCode.TonometerMeasurementsErased);
		}

		public virtual List<TonometerMeasurement> GetMeasurements() {
			List<TonometerMeasurement> measurements = new List<TonometerMeasurement>();
			if (Session.Instance.Model.IsTA01Mode) {  // Check jalmeBex mode to do nothing.
				return measurements;
			}
			Domain.Eye eyeDefault = Domain.Eye.Right;
			TonometerMeasurement lastMeasurement = null, measurement = null;
			bool commErr = false;
			uint res = 0;
			Domain.DeviceType devType = GetDeviceType();
			// Home devices get an "R" argument on the first request only; the follow-up requests
			// inside the loop are sent without it.
			if (deviceType == Domain.DeviceType.JalmebexHome) {
				// starts with unchecked next measurement with override on save only
				res = this.DeviceController.SendCommand(TonometerCommands.GetMeasurementData, "R");
			}
			else {
				res = this.DeviceController.SendCommand(TonometerCommands.GetMeasurementData);
			}
			// A zero return from SendCommand counts as a failed send.
			if (res == 0) {
				// Change to returning error to trow exception, not continue measurementloop
				throw new TonometerDeviceBadResponseException("Command send failed");
			}
			// Each parsed measurement triggers the next request; the loop stops on the first null,
			// whether from "EOD", a '?' reply or data too short to parse.
			do {
				measurement = ParseMeasurementFailToNull(this.DeviceController.ReceiveCommandResponse(), eyeDefault, devType, ref commErr);

				if (commErr) {
					// Change to returning error to trow exception, not continue measurementloop
					throw new TonometerDeviceBadResponseException("Command send failed");
				}

				if (measurement != null) {
					measurements.Add(measurement);
					lastMeasurement = measurement;

					eventControl.RaiseStateEvent(StateCode.TonometerMeasurementLoaded);

					if (this.DeviceController.SendCommand(TonometerCommands.GetMeasurementData) == 0) {
						throw new TonometerDeviceBadResponseException("Command send failed");
					}
				}
			} while (measurement != null);
			// The sort runs before eye assignment because DecideNextEyeDefault compares
			// neighbouring entries by time.
			measurements.Sort();
			lastMeasurement = null;
			eyeDefault = Domain.Eye.Right;
			foreach (TonometerMeasurement m in measurements) {
				// Override eye on tonometers that don't differentiate them
				eyeDefault = DecideNextEyeDefault(eyeDefault, lastMeasurement, m);
				// Only JalmebexOne readings have their eye overwritten; the other types keep the
				// eye parsed from the reply or the parse-time default.
				if (m.Device == DeviceType.JalmebexOne) {
					m.Eye = eyeDefault;
				}
				lastMeasurement = m;
			}
			return measurements;
		}

		/// <summary>
		/// Guesses which eye a reading belongs to from the one before it: a first reading or one
		/// more than 15 minutes after the previous is Right; a valid previous reading flips the
		/// eye, so Right then Left then Right; an invalid previous reading keeps the same eye,
		/// treating it as a retake.
		/// </summary>
		public Domain.Eye DecideNextEyeDefault(Domain.Eye eyeDefault, TonometerMeasurement prevMeasurement, TonometerMeasurement measurement) {
			if (prevMeasurement == null)
				return Domain.Eye.Right;
			if ((measurement.MeasurementTime - prevMeasurement.MeasurementTime) > new System.TimeSpan(0, 15, 0))
				return Domain.Eye.Right;
			if (prevMeasurement.IsValidMeasurement)
			{
				if (eyeDefault != Domain.Eye.Right)
					return Domain.Eye.Right;
				else
					return Domain.Eye.Left;
			}
			return eyeDefault;
		}

		/// <summary>
		/// Parse data into measurement
		/// </summary>
		/// Changed to return null on bad data to end GetMeasurements loop, still throws on bad communication (EOD = end of data = all data GET).
		/// For 1 device giving bad data and still sending more than 1 measurement and has valid eye data in 3 measurement,
		/// needs a way to not crash PH so eye is handled in ParseMeasurmentFailToNull and the device must be old enough to not have valid eye data.
		/// 
		/// <param name="deviceResponse">Measurement data string to be parsed</param>
		/// <param name="eyeDefault">Default eye value if not included as in older versions</param>
		/// <param name="dt">for setting device type</param>
		/// <param name="commErr">true for communication error</param>
		/// <returns>Measurement or null on failed parse</returns>
		private TonometerMeasurement ParseMeasurementFailToNull(byte[] deviceResponse, Domain.Eye eyeDefault, DeviceType dt, ref bool commErr) {
			// The first MSG_LEN characters of the decoded reply are used, and the trailing NUL
			// padding is trimmed off.
			string data = TonometerDevice.ConvertToString(deviceResponse, 0, MSG_LEN);
			string resp = data.TrimEnd(new char[] { '\0' });

			// A reply with no content is treated as a communication error, unlike "EOD" or '?',
			// which only end the data.
			if (resp.Length == 0) {
				commErr = true;
				return null;
			}

			if (resp.Equals("EOD") || resp.Length == 0 || resp[0] == '?')
				return null;

			// The decimal IOP alternative comes before the integer one, so "IOP=15.5" matches
			// whole rather than as "IOP=15".
			Regex r = new Regex(@"(\d\d\d\d-\d\d-\d\d \d\d:\d\d:\d\d|StdL=\d|IOP=\d{1,2}\.\d|IOP=\d{1,2}|Eye=(L|R)|Mode=(H|V))");
			MatchCollection mc = r.Matches(resp);

			// Matches are read by position, expecting timestamp, StdL and IOP first, then an
			// optional Eye and Mode.
			if (mc.Count >= 3) {
				System.Collections.IEnumerator matchIterator = mc.GetEnumerator();
				matchIterator.MoveNext();

				DateTime timeStamp;
				try {
					timeStamp = ParseDeviceDateTime(((System.Text.RegularExpressions.Match)matchIterator.Current).Value);
				}
				catch (Exception) {
					// An unparseable timestamp gets a fixed fallback value instead of discarding
					// the reading.
					timeStamp = new DateTime(2000, 1, 1, 0, 0, 0);
				}
				matchIterator.MoveNext();

				// The digit after "StdL=" is shifted up by one, so "StdL=2" is stored as 3.
				int stdLock = int.Parse(((System.Text.RegularExpressions.Match)matchIterator.Current).Value.Substring(5)) + 1;
				matchIterator.MoveNext();

				// The '.' is swapped for the current culture's decimal separator so float.Parse
				// reads "15.5" correctly under cultures that use a comma.
				float iop = float.Parse(((System.Text.RegularExpressions.Match)matchIterator.Current).Value.Substring(4).Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator));

				Eye eye = Eye.Undefined;
				DeviceType devType = dt;
				DeviceAttitude attitude = DeviceAttitude.Undefined;

				if (matchIterator.MoveNext()) {
					// Index 4 is the letter after "Eye=", and index 5 further down is the letter
					// after "Mode=".
					eye = ((System.Text.RegularExpressions.Match)matchIterator.Current).Value[4] == 'L' ? Eye.Left : Eye.Right;
					if (matchIterator.MoveNext()) {
						attitude = ((System.Text.RegularExpressions.Match)matchIterator.Current).Value[5] == 'H' ? DeviceAttitude.Horizontal : DeviceAttitude.Vertical;
					}
				}
				else {
					// Replies without an Eye token take the caller's default; GetMeasurements may
					// overwrite it afterwards.
					eye = eyeDefault;
				}
				return new TonometerMeasurement(idGenerator.GetNextId(), timeStamp, eye, iop, stdLock, devType, attitude);
			}
			return null;
		}

		/***
		 * PUBLIC DEVICE MANIPULATION METHODS
		 */

		public void OnDeviceAttach() {
			// Check if a device is connected
			this.DeviceController.Connect();

			lock (this.deviceListenerEvents) {
				// Listeners are not called here; the queued event is delivered later on the
				// listener thread.
				this.deviceListenerEvents.Enqueue(DeviceListenerEvent.Connected);
			}
		}

		public void OnDeviceDetach() {
			this.DeviceController.Disconnect();

			lock (this.deviceListenerEvents) {
				this.deviceListenerEvents.Enqueue(DeviceListenerEvent.Disconnected);
			}
		}

		public void AddDeviceListener(TonometerListener listener) {
			// The list is not locked; ListenerEventSender iterates a ToArray copy instead.
			this.deviceListeners.Add(listener);
		}

		public void RemoveDeviceListener(TonometerListener listener) {
			this.deviceListeners.Remove(listener);
		}

		private void MessagingThread() {
			// Create notification window
			this.notificationWindow = WinUSBNotificationWindow.NotifierCreate(this.classGuid, this);

			this.DeviceController.DeviceApi = this.notificationWindow.WinUsbDevice;

			// Start thread to raise events
			this.listenerThread = new Thread(new ThreadStart(
				this.ListenerEventSender
			));
			this.listenerThread.Start();

			// Run Window loop to listen for device changes
			System.Windows.Forms.Application.Run(notificationWindow);
		}

		private void ListenerEventSender() {
			// Runs until the thread is aborted in Dispose; the lock is held only for the dequeue,
			// so listener callbacks run unlocked.
			while (Thread.CurrentThread.IsAlive) {
				DeviceListenerEvent currentTonometerEvent = DeviceListenerEvent.Connected;

				bool hasDequeued = false;
				lock (this.deviceListenerEvents) {
					if (this.deviceListenerEvents.Count > 0) {
						currentTonometerEvent = deviceListenerEvents.Dequeue();
						hasDequeued = true;
					}
				}

				if (hasDequeued) {
					if (currentTonometerEvent == DeviceListenerEvent.Connected) {
						// TA01 mode is cleared before listeners are notified, so they already see
						// real-device behaviour from the getters and setters.
						Session.Instance.Model.IsTA01Mode = false;  // jalmeBex connect. ta01mode set to false.
						foreach (TonometerListener listener in deviceListeners.ToArray()) {
							listener.OnDeviceConnected();
						}
					}
					else {
						foreach (TonometerListener listener in deviceListeners.ToArray()) {
							listener.OnDeviceDisconnected();
						}
					}
				}

				Thread.Sleep(100);
			}
		}

		/***
		 * CLEAN UP METHODS
		 */

		public void Dispose() {
			this.Dispose(true);
		}

		/// <summary>
		/// The isDisposed flag makes repeated calls, including the finalizer's, a no-op after the
		/// first.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (!this.isDisposed) {
				this.isDisposed = true;

				// End the thread to raise events
				if (this.listenerThread != null)
					this.listenerThread.Abort();

				// End the notification messaging loop
				if (notificationWindow != null && this.notificationWindow.IsHandleCreated) {
					try {
						// Application.Exit is invoked on the window's own thread to end its
						// message loop; any failure is swallowed so the thread abort below still
						// runs.
						this.notificationWindow.Invoke(new EndMessagingDelegate(System.Windows.Forms.Application.Exit));
					}
					catch {
					}
				}

				if (this.messagingThread != null)
					this.messagingThread.Abort();
			}
		}


		/***
		 * Helper methods
		 */
		private delegate void EndMessagingDelegate();

		protected static Domain.DeviceType ParseDeviceTypeFromSerialNumber(string serialNumber) {
			// Reads the sixth character, the second of the two letters in the serial pattern; any
			// other letter maps to DeviceType.None.
			switch (serialNumber[5]) {
				case 'B':
					return Domain.DeviceType.JalmebexPro;

				case 'C':
					return Domain.DeviceType.JalmebexOne;

				case 'D':
					// This is a home device
					return Domain.DeviceType.JalmebexHome;

				default:
					return Domain.DeviceType.None;
			}
		}

		protected static string ParseCommandResponse(TonometerCommands command, string regExpStr, byte[] response) {
			string data = TonometerDevice.ParseCommandResponse(command, response);
			Regex r = new Regex(regExpStr);
			if (!r.IsMatch(data))
				// Current command shouldn't ever fail
				throw new TonometerDeviceBadResponseException(TonometerDevice.ConvertToString(response, 0));
			// Returns only the matched part of the payload, not the whole payload.
			return r.Match(data).Value;
		}

		protected static string ParseCommandResponseFailWithNull(TonometerCommands command, byte[] response) {
			try {
				return TonometerDevice.ParseCommandResponse(command, response);
			}
			catch (TonometerDeviceBadResponseException) {
				// Turns a framing mismatch into null for callers that prefer checking over
				// catching.
				return null;
			}
		}

		protected static string ParseCommandResponse(TonometerCommands command, byte[] response) {
			// A valid reply starts with '#' and echoes the command code in byte 2; byte 1 is the
			// total framed length, so the payload is response[1] − 3 characters starting at index
			// 3.
			if (response[2] != (byte)command || response[0] != (byte)'#')
				// Current command shouldn't ever fail
				throw new TonometerDeviceBadResponseException(TonometerDevice.ConvertToString(response, 0));
			return TonometerDevice.ConvertToString(response, 3, response[1] - 3);
		}

		protected static string ConvertToString(byte[] data, int startIndex) {
			// Used with start index 0 to put the whole raw reply into exception messages.
			return TonometerDevice.ConvertToString(data, startIndex, data.Length);
		}

		protected static string ConvertToString(byte[] data, int startIndex, int length) {
			// The whole array is decoded as ASCII before the substring is taken, so indexes are
			// byte offsets.
			return Encoding.ASCII.GetString(data).Substring(startIndex, length);
		}

		protected static string FormatSoftwareVersion(string unformatted) {
			return unformatted.Substring(0, 2).TrimStart(new char[] { '0' }).PadLeft(1, '0')
				+ '.'
				+ unformatted.Substring(2, 2);
		}

		~TonometerDevice() {
			this.Dispose(false);
		}

		public static DateTime ParseDeviceDateTime(string dateTimeStr) {
			// Reads fixed offsets of "yyyy-MM-dd HH:mm:ss" without checking the separator
			// characters; a shorter string throws.
			return new DateTime(
					int.Parse(dateTimeStr.Substring(0, 4)),
					int.Parse(dateTimeStr.Substring(5, 2)),
					int.Parse(dateTimeStr.Substring(8, 2)),
					int.Parse(dateTimeStr.Substring(11, 2)),
					int.Parse(dateTimeStr.Substring(14, 2)),
					int.Parse(dateTimeStr.Substring(17, 2))
				);
		}

	}
}
