// Stand-in for the WinUSB API (winusb.dll) and the tonometer, for running and testing without the hardware.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace WinUSBDeviceAPI
{
    public delegate void ReadCompletionDelegate(byte[] buffer, int lastErrorCode, object userContext);
    public delegate void WriteCompletionDelegate(int byteCount, int lastErrorCode, object userContext);

    public interface WinUSBNotifyDevice
    {
        void OnDeviceAttach();
        void OnDeviceDetach();
    }

    public interface WinUSBDeviceAPINotification
    {
        void OnDeviceAttach();
        void OnDeviceDetach();
        void OnReadCompletion(int ep, byte[] buffer, int lastErrorCode, object userContext);
        void OnWriteCompletion(int ep, int byteCount, int lastErrorCode, object userContext);
    }

    /// <summary>
    /// Talks to a <see cref="SimulatedTonometer"/> instead of winusb.dll. While activated, the device is
    /// attached when the file named by JALMEBEX_DEVICE_FILE appears and detached when it goes away (the
    /// file is checked at Activate and then every half second); every pipe reaches the same device.
    /// </summary>
    public class WinUsbDeviceApi
    {
        private const int ErrorInvalidHandle = 6;
        private const int ErrorSemTimeout = 121;

        private WinUSBDeviceAPINotification notification;
        private SimulatedTonometer device;
        private System.Threading.Timer watcher;

        /// <summary>
        /// The stand-in serves a single device, so the interface GUID is not needed.
        /// </summary>
        public WinUsbDeviceApi(Guid deviceInterfaceGuid)
        {
        }

        public void Activate(WinUSBDeviceAPINotification window)
        {
            notification = window;
            Watch(null);
            watcher = new System.Threading.Timer(Watch, null, 500, 500);
        }

        public void Deactivate()
        {
            notification = null;
            if (watcher != null)
                watcher.Dispose();
            if (device != null)
                device.Detach();
        }

        /// <summary>
        /// Plugs the device in when its file appears and unplugs it when the file is gone.
        /// </summary>
        private void Watch(object state)
        {
            lock (this)
            {
                WinUSBDeviceAPINotification listener = notification;
                string path = Environment.GetEnvironmentVariable(SimulatedTonometer.DeviceFileVariable);
                bool present = !string.IsNullOrEmpty(path) && File.Exists(path);
                if (listener == null || present == (device != null))
                    return;
                if (present)
                {
                    device = SimulatedTonometer.Load(path);
                    if (device == null)
                        return;
                    device.Attach();
                    listener.OnDeviceAttach();
                }
                else
                {
                    device.Detach();
                    device = null;
                    listener.OnDeviceDetach();
                }
            }
        }

        public void WndProc(ref Message m)
        {
            // No real device, so there are no device change messages to act on.
        }

        public void SetPipeTimeout(byte pipe, uint timeout)
        {
            // Replies are ready as soon as a frame is written, so reads never wait.
        }

        public byte[] ReadBlocking(byte pipe, int count)
        {
            byte[] reply = device == null ? null : device.TakeReply();
            if (reply == null)
                return new byte[0];
            byte[] buffer = new byte[Math.Min(count, reply.Length)];
            Array.Copy(reply, buffer, buffer.Length);
            return buffer;
        }

        public void Read(byte pipe, int count)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                byte[] buffer = ReadBlocking(pipe, count);
                WinUSBDeviceAPINotification target = notification;
                if (target != null)
                    target.OnReadCompletion(pipe & 0x7F, buffer, buffer.Length == 0 ? ErrorSemTimeout : 0, null);
            });
        }

        public int WriteBlocking(byte pipe, byte[] buffer)
        {
            return (int)WriteViaBulkTransfer(pipe, ref buffer, (uint)buffer.Length);
        }

        public void Write(byte pipe, byte[] buffer)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                int byteCount = WriteBlocking(pipe, buffer);
                WinUSBDeviceAPINotification target = notification;
                if (target != null)
                    target.OnWriteCompletion(pipe & 0x7F, byteCount, byteCount == 0 ? ErrorInvalidHandle : 0, null);
            });
        }

        /// <summary>
        /// Hands one frame to the device; 0 when no device is attached.
        /// </summary>
        public uint WriteViaBulkTransfer(byte pipeId, ref byte[] buffer, uint length)
        {
            SimulatedTonometer target = device;
            int count = (int)Math.Min(length, (uint)buffer.Length);
            if (target == null || !target.Receive(buffer, count))
                return 0;
            if (count > 2 && buffer[2] == SimulatedTonometer.ResetCommand)
                new Thread(Restart) { IsBackground = true }.Start();
            return (uint)count;
        }

        /// <summary>
        /// Copies one pending reply frame to the start of buffer; 0 when nothing is pending.
        /// </summary>
        public uint ReadViaBulkTransfer(byte pipeId, uint bytesToRead, ref byte[] buffer)
        {
            byte[] reply = device == null ? null : device.TakeReply();
            if (reply == null)
                return 0;
            int count = (int)Math.Min(Math.Min(bytesToRead, (uint)reply.Length), (uint)buffer.Length);
            Array.Copy(reply, buffer, count);
            return (uint)count;
        }

        /// <summary>
        /// After a reset the device detaches once its ACK has been read (or after 2 s), and attaches
        /// again about 1 s later.
        /// </summary>
        private void Restart()
        {
            SimulatedTonometer target = device;
            for (int i = 0; i < 100 && target.HasReply; i++)
                Thread.Sleep(20);
            target.Detach();
            WinUSBDeviceAPINotification listener = notification;
            if (listener == null)
                return;
            listener.OnDeviceDetach();
            Thread.Sleep(1000);
            listener = notification;
            if (listener == null)
                return;
            target.Attach();
            listener.OnDeviceAttach();
        }
    }
}
