/*
 * Drives the tonometer manager and device against a simulated tonometer whose contents are the
 * lines of a temporary file named by an environment variable. Each test writes those lines,
 * activates a WinUsbDeviceApi whose notification window passes attach and detach to the device,
 * then calls the manager's OnDeviceConnected and checks the model's ConnectedDevice and the state
 * codes raised. The constructor and Dispose set up and undo the shared session, environment and
 * event subscription. One test swaps in a canned controller to check reply parsing alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Jalmebex.DebugUtil;
using Jalmebex.Domain;
using Jalmebex.Event;
using Jalmebex.Tonometer;
using WinUSBDeviceAPI;
using Xunit;
using ZenneLix;

namespace Jalmebex.Tests
{
    /// <summary>
    /// The session's manager and device over the simulated tonometer, joined as the listener thread
    /// joins them, without the Windows Forms notification window.
    /// </summary>
    public class TonometerTests : IDisposable
    {
        /// <summary>
        /// The simulated device finds its backing file through this variable. The previous value is
        /// kept so that Dispose can put it back.
        /// </summary>
        private const string DeviceFile = "JALMEBEX_DEVICE_FILE";
        private readonly string oldDeviceFile = Environment.GetEnvironmentVariable(DeviceFile);
        private readonly string file = Path.GetTempFileName();
        /// <summary>
        /// The device comes from the shared session, so its state carries over between tests.
        /// Dispose deactivates its API and clears ConnectedDevice for that reason.
        /// </summary>
        private readonly TonometerDevice device = (TonometerDevice)TestSession.Instance.Device;
        private readonly List<StateCode> states = new List<StateCode>();

        public TonometerTests()
        {
            TestSession.Instance.Model.IsTA01Mode = false; // as the listener thread does before a connect
            Environment.SetEnvironmentVariable(DeviceFile, file);
            // StateEvent is static, so the handler must be removed in Dispose or handlers from
            // earlier tests would keep collecting codes.
            StateEventControl.StateEvent += OnState;
        }

        public void Dispose()
        {
            StateEventControl.StateEvent -= OnState;
            // The null check covers the canned-controller test, whose DeviceApi is never set.
            device.DeviceController.DeviceApi?.Deactivate();
            TestSession.Instance.Model.ConnectedDevice = null;
            Environment.SetEnvironmentVariable(DeviceFile, oldDeviceFile);
            File.Delete(file);
        }

        [Fact]
        public void OneDeviceIsReadAndItsSortedReadingsGetAlternatingEyes()
        {
            ConnectedDevice connected = Connect("serial=1501AC001", "version=0103",
                "record=2015-04-23 10:30:00 StdL=0 IOP=14.5", "record=2015-04-23 10:00:00 StdL=1 IOP=15.5 Eye=L", "record=2015-04-23 10:01:00 StdL=0 IOP=16");

            Assert.Equal("1501AC001", connected.DeviceDescription.SerialNumber);
            // In these tests the serial letters AC go with JalmebexOne, AD with JalmebexHome and
            // AX with None.
            Assert.Equal(DeviceType.JalmebexOne, connected.DeviceDescription.DeviceType);
            // The version text "0103" reads as "1.03", "1203" as "12.03" and "0003" as "0.03".
            Assert.Equal("1.03", connected.DeviceDescription.SoftwareVersion);
            Assert.False(connected.TimeUpdated);
            // The records come in as 10:30, 10:00 and 10:01 and are expected sorted by time. They
            // get Right, Left, Right in turn even though the first is marked Eye=L. Level is StdL
            // plus one, so StdL=1 gives 2.
            Assert.Equal(new[] { "10:00:00 Right 15.5 2", "10:01:00 Left 16 1", "10:30:00 Right 14.5 1" },
                connected.AllMeasurements.Select(m => string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss} {1} {2} {3}", m.MeasurementTime, m.Eye, m.Pressure, m.Level)));
            Assert.Equal(3, connected.Measurements.Count);
            Assert.Equal(3, states.Count(s => s == StateCode.TonometerMeasurementLoaded));
            // Apart from one MeasurementLoaded per record, the only codes are Connected and then
            // AllMeasurementsLoaded, in that order.
            Assert.Equal(new List<StateCode> { StateCode.TonometerConnected, StateCode.TonometerAllMeasurementsLoaded }, states.Where(s => s != StateCode.TonometerMeasurementLoaded).ToList());
        }

        [Fact]
        public void HomeDeviceRestartsItsDownloadAndKeepsTheDeviceEyes()
        {
            // An unreadable record ends a download, so a later plain request would go on after it.
            ConnectedDevice connected = Connect("serial=1501AD002", "version=1203",
                "record=2015-04-23 10:00:00 StdL=0 IOP=15.5 Eye=L Mode=V", "record=?", "record=2015-04-23 10:05:00 StdL=0 IOP=17.0 Eye=R");

            Assert.Equal(DeviceType.JalmebexHome, connected.DeviceDescription.DeviceType);
            Assert.Equal("12.03", connected.DeviceDescription.SoftwareVersion);
            // Only the record before "record=?" is loaded. Unlike the One device, its Eye=L and
            // Mode=V are kept as Left and Vertical.
            TonometerMeasurement first = Assert.Single(connected.AllMeasurements);
            Assert.Equal(Eye.Left, first.Eye);
            Assert.Equal(DeviceAttitude.Vertical, first.DeviceAttitude);
            // Asking the device again returns the same single record, so the download started over
            // from the beginning.
            Assert.Equal(first.MeasurementTime, Assert.Single(device.GetMeasurements()).MeasurementTime);
        }

        [Fact]
        public void WrongClockIsSetAndEraseEmptiesTheDevice()
        {
            // The 2001 clock counts as wrong, so connecting must set it and report TimeUpdated.
            ConnectedDevice connected = Connect("serial=1501AC003", "version=0103", "clock=2001-01-01 00:00:00", "record=2015-04-23 10:00:00 StdL=0 IOP=15.5");

            Assert.True(connected.TimeUpdated);
            // Substring(6) skips the six characters of "clock=".
            string clock = File.ReadAllLines(file).Single(l => l.StartsWith("clock=")).Substring(6);
            // The written clock must lie within ten seconds of local time.
            Assert.InRange((DateTime.ParseExact(clock, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.Now).TotalSeconds, -10, 10);

            device.ClearMeasurements();

            Assert.DoesNotContain(File.ReadAllLines(file), l => l.StartsWith("record="));
            Assert.Contains(StateCode.TonometerMeasurementsErased, states);
        }

        [Fact]
        public async Task FirmwareIsSentAndTheDeviceComesBackAfterItsReset()
        {
            Connect("serial=1501AC004", "version=0103");

            // The firmware is Intel HEX text: two four-byte data records and an end-of-file
            // record. It runs on the pool so that the ten-second race can fail the test instead of
            // hanging it.
            Task update = Task.Run(() => device.UpdateDeviceSoftware(":0400000001020304F2\r\n:04000400A0B0C0D0F4\r\n:00000001FF\r\n"));
            Assert.Same(update, await Task.WhenAny(update, Task.Delay(10000)));
            // Awaiting again rethrows any exception the update raised.
            await update;

            // After its reset the device must be connected again and still answer with its serial.
            Assert.True(device.DeviceController.IsConnected);
            Assert.Equal("1501AC004", device.GetSerialNumber());
        }

        [Fact]
        public void GarbledReplyLeavesAMalfunctionedDeviceWithoutSerial()
        {
            ConnectedDevice connected = Connect("serial=garbled", "version=0103");

            Assert.Equal("", connected.DeviceDescription.SerialNumber);
            // An unreadable serial leaves it empty, and Malfunctioned is raised after loading
            // ends.
            Assert.Equal(new List<StateCode> { StateCode.TonometerConnected, StateCode.TonometerAllMeasurementsLoaded, StateCode.TonometerMalfunctioned }, states);
        }

        [Fact]
        public void PluggedInTonometerIsReadAfterTheDebugDeviceWasInstalled()
        {
            // Connecting must put the real device back in place of the installed dummy.
            TestSession.Instance.Device = new DummyTonometerDevice();

            ConnectedDevice connected = Connect("serial=1501AC006", "version=0103");

            Assert.Equal("1501AC006", connected.DeviceDescription.SerialNumber);
            Assert.Same(device, TestSession.Instance.Device);
        }

        [Fact]
        public void RepliesAreParsedByTheProtocolRules()
        {
            // Replies are served in the order the three getters below send their commands: date,
            // version, serial.
            device.DeviceController = new CannedController("24-03-05 10:20:30", "0003", "1501AX005");

            // "24-03-05" is read as year, month and day, giving 5 March 2024.
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), device.GetDeviceDateTime());
            Assert.Equal("0.03", device.GetSoftwareVersion());
            Assert.Equal(DeviceType.None, device.GetDeviceType());
        }

        private ConnectedDevice Connect(params string[] deviceLines)
        {
            // The lines are written before activation so that the device sees them when it
            // attaches.
            File.WriteAllLines(file, deviceLines);
            // A new API is made for each connect because Dispose deactivates the previous one.
            device.DeviceController.DeviceApi = new WinUsbDeviceApi(new Guid("3068819B-5537-4A89-BA75-0A44AF4F2302"));
            device.DeviceController.DeviceApi.Activate(new NotificationWindow(device));
            // This runs the manager's connect path as the listener thread would, then reads its
            // result from the model.
            TestSession.Instance.TonometerManager.OnDeviceConnected();
            return TestSession.Instance.Model.ConnectedDevice;
        }

        private void OnState(object sender, StateEventArgs e)
        {
            lock (states)
                states.Add(e.Code);
        }

        /// <summary>
        /// Passes attach and detach on to the device, as WinUSBNotificationWindow does.
        /// </summary>
        private class NotificationWindow : WinUSBDeviceAPINotification
        {
            private readonly WinUSBNotifyDevice device;

            public NotificationWindow(WinUSBNotifyDevice device) { this.device = device; }
            public void OnDeviceAttach() { device.OnDeviceAttach(); }
            public void OnDeviceDetach() { device.OnDeviceDetach(); }
            /// <summary>
            /// Only attach and detach matter here, so read and write completions are ignored.
            /// </summary>
            public void OnReadCompletion(int ep, byte[] buffer, int lastErrorCode, object userContext) { }
            public void OnWriteCompletion(int ep, int byteCount, int lastErrorCode, object userContext) { }
        }

        /// <summary>
        /// Answers each command with the next text, framed as the device frames it.
        /// </summary>
        private class CannedController : ITonometerDeviceController
        {
            private readonly Queue<string> replies;
            /// <summary>
            /// Holds the last command byte so that the next reply can echo it.
            /// </summary>
            private byte command;

            public CannedController(params string[] replies) { this.replies = new Queue<string>(replies); }
            public bool IsConnected { get { return true; } }
            public WinUsbDeviceApi DeviceApi { get; set; }
            public void Connect() { }
            public void Disconnect() { }
            /// <summary>
            /// Reports a full message length as sent. The payload overloads below ignore their
            /// payload.
            /// </summary>
            public uint SendCommand(TonometerCommands command) { this.command = (byte)command; return TonometerDevice.MSG_LEN; }
            public uint SendCommand(TonometerCommands command, string payload) { return SendCommand(command); }
            public uint SendCommand(TonometerCommands command, byte[] payload) { return SendCommand(command); }

            public byte[] ReceiveCommandResponse()
            {
                byte[] text = Encoding.ASCII.GetBytes(replies.Dequeue());
                byte[] frame = new byte[256];
                frame[0] = (byte)'#';
                // The length counts the text plus three header bytes (marker, length, command), so
                // "0003" gives 7. The rest of the 256-byte frame stays zero.
                frame[1] = (byte)(text.Length + 3);
                frame[2] = command;
                text.CopyTo(frame, 3);
                return frame;
            }
        }
    }
}
