// Stand-in for the WinUSB API (winusb.dll) and the tonometer, for running and testing without the hardware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace WinUSBDeviceAPI
{
    /// <summary>
    /// A tonometer kept in a plain text file of key=value lines (serial, version, optional clock,
    /// record lines; '#' starts a comment). It answers each 64-byte frame '#', N, command, payload
    /// with one frame built the same way, and writes a new clock or erased records back to the file.
    /// </summary>
    internal class SimulatedTonometer
    {
        public const string DeviceFileVariable = "JALMEBEX_DEVICE_FILE";
        public const byte ResetCommand = (byte)'R';

        private const int MsgLen = 64;
        private const string ClockFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly object sync = new object();
        private readonly string path;
        private readonly List<string> lines;
        private readonly Queue<byte[]> replies = new Queue<byte[]>();
        private TimeSpan clockOffset = TimeSpan.Zero;
        private int position;
        private bool attached;

        private SimulatedTonometer(string path)
        {
            this.path = path;
            lines = new List<string>(File.ReadAllLines(path));
            string clock = Value("clock");
            if (clock != null)
                clockOffset = DateTime.ParseExact(clock, ClockFormat, CultureInfo.InvariantCulture) - File.GetLastWriteTime(path);
        }

        /// <summary>
        /// The device in the file, or null when there is no file or its serial holds a Pro serial
        /// (four digits, two letters, three digits, the second letter 'B'), which the stand-in never reports.
        /// </summary>
        public static SimulatedTonometer Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            SimulatedTonometer device = new SimulatedTonometer(path);
            Match serial = Regex.Match(device.Value("serial") ?? "", @"\d{4}[a-zA-Z]{2}\d{3}");
            if (serial.Success && serial.Value[5] == 'B')
                return null;
            return device;
        }

        public bool HasReply
        {
            get { lock (sync) return replies.Count > 0; }
        }

        public void Attach()
        {
            lock (sync)
            {
                attached = true;
                position = 0;
                replies.Clear();
            }
        }

        public void Detach()
        {
            lock (sync)
            {
                attached = false;
                replies.Clear();
            }
        }

        /// <summary>
        /// Takes one host frame and queues the reply; false when the device is not attached.
        /// </summary>
        public bool Receive(byte[] frame, int length)
        {
            lock (sync)
            {
                if (!attached)
                    return false;
                byte command = length > 2 ? frame[2] : (byte)0;
                if (length < 3 || frame[0] != (byte)'#' || frame[1] < 3)
                {
                    replies.Enqueue(Frame(command, "?"));
                    return true;
                }
                string payload = Encoding.ASCII.GetString(frame, 3, Math.Min(frame[1], length) - 3);
                replies.Enqueue(Frame(command, Answer((char)command, payload)));
                return true;
            }
        }

        public byte[] TakeReply()
        {
            lock (sync)
                return replies.Count > 0 ? replies.Dequeue() : null;
        }

        private string Answer(char command, string payload)
        {
            switch (command)
            {
                case 'S':
                    return Value("serial") ?? "";
                case 'V':
                    return Value("version") ?? "";
                case 'T':
                    if (payload.Length == 0)
                        return (DateTime.Now + clockOffset).ToString(ClockFormat, CultureInfo.InvariantCulture);
                    DateTime clock;
                    if (!DateTime.TryParseExact(payload, ClockFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out clock))
                        return "?";
                    clockOffset = clock - DateTime.Now;
                    SetValue("clock", payload);
                    Save();
                    return "ACK";
                case 'C':
                    lines.RemoveAll(line => Key(line) == "record");
                    position = 0;
                    Save();
                    return "ACK";
                case 'M':
                    if (payload == "R")
                        position = 0;
                    List<string> records = lines.FindAll(line => Key(line) == "record");
                    if (position < records.Count)
                        return ValueOf(records[position++]);
                    position = 0;
                    return "EOD";
                case 'D':
                    return "";
                case 'U':
                case 'F':
                case 'R':
                    return "ACK";
                default:
                    return "?";
            }
        }

        private static byte[] Frame(byte command, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            int length = Math.Min(bytes.Length, MsgLen - 3);
            byte[] frame = new byte[MsgLen];
            frame[0] = (byte)'#';
            frame[1] = (byte)(length + 3);
            frame[2] = command;
            Array.Copy(bytes, 0, frame, 3, length);
            return frame;
        }

        private void Save()
        {
            // A clock line holds the device clock at the time the file is written.
            if (Value("clock") != null)
                SetValue("clock", (DateTime.Now + clockOffset).ToString(ClockFormat, CultureInfo.InvariantCulture));
            File.WriteAllLines(path, lines);
        }

        private string Value(string key)
        {
            string line = lines.Find(l => Key(l) == key);
            return line == null ? null : ValueOf(line);
        }

        private void SetValue(string key, string value)
        {
            int index = lines.FindIndex(l => Key(l) == key);
            if (index < 0)
                lines.Add(key + "=" + value);
            else
                lines[index] = key + "=" + value;
        }

        private static string Key(string line)
        {
            string trimmed = line.Trim();
            int equals = trimmed.IndexOf('=');
            return trimmed.StartsWith("#") || equals < 0 ? null : trimmed.Substring(0, equals).Trim();
        }

        private static string ValueOf(string line)
        {
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }
    }
}
