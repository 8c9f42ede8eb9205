using System;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using WinUSBDeviceAPI;

namespace Jalmebex.Tonometer
{
    /// <summary>
    /// Every outgoing USB message is a MSG_LEN (64) byte frame; replies are read into a 256 byte
    /// buffer.
    /// </summary>
    public class TonometerDeviceController : ITonometerDeviceController
    {
        public const int MSG_LEN = 64;

        private const byte EndpointTx = 1;
        /// <summary>
        /// 129 is 0x81, the IN endpoint with address 1, paired with OUT endpoint 1.
        /// </summary>
        private const byte EndpointRx = 129;

        private WinUsbDeviceApi deviceApi;
        
        private bool isConnected = false;
        public bool IsConnected
        {
            get { return isConnected; }
        }
        public WinUsbDeviceApi DeviceApi
        {
            get { return deviceApi; }
            set { deviceApi = value; }
        }

        private TonometerCommands lastCommand = TonometerCommands.Undefined;

        public TonometerDeviceController(WinUsbDeviceApi deviceApi)
        {
            this.deviceApi = deviceApi;
        }

        public void Connect()
        {
            // Only sets the flag; no USB call is made, so a true value does not prove the device
            // answers.
            isConnected = true;
        }

        public void Disconnect()
        {
            isConnected = false;
        }

        public uint SendCommand(TonometerCommands command)
        {
            if (!IsConnected)
            {
                throw new TonometerDeviceNotConnectedException("Device not connected!");
            }

            byte[] txBuffer = MakeSendBuffer(new byte[] { (byte)command });

            uint numBytesTransferred = 0;

            numBytesTransferred = deviceApi.WriteViaBulkTransfer(EndpointTx, ref txBuffer, (uint)txBuffer.Length);

            // A short write is reported as 0 so callers can test for failure with one comparison.
            if (numBytesTransferred != txBuffer.Length)
            {
                numBytesTransferred = 0;
            }

            // Recorded so the next receive knows whether a multi-chunk reply is expected.
            lastCommand = command;

            return numBytesTransferred;
        }

        public uint SendCommand(TonometerCommands command, string payload)
        {
            // Non-ASCII characters become '?'. Command byte plus payload must fit in 62 bytes or
            // MakeSendBuffer throws.
            return SendCommand(command, Encoding.ASCII.GetBytes(payload.ToCharArray()));
        }

        public uint SendCommand(TonometerCommands command, byte[] payload)
        {
            if (!IsConnected)
            {
                throw new TonometerDeviceNotConnectedException("Device not connected!");
            }

            byte[] preSendBuffer = new byte[payload.Length + 1];
            preSendBuffer[0] = (byte)command;
            payload.CopyTo(preSendBuffer, 1);

            byte[] txBuffer = MakeSendBuffer(preSendBuffer);

            uint numBytesTransferred = 0;

            numBytesTransferred = deviceApi.WriteViaBulkTransfer(EndpointTx, ref txBuffer, (uint)txBuffer.Length);

            if (numBytesTransferred != txBuffer.Length)
            {
                numBytesTransferred = 0;
            }

            lastCommand = command;

            return numBytesTransferred;
        }

        public byte[] ReceiveCommandResponse()
        {
            if (!IsConnected)
            {
                throw new TonometerDeviceNotConnectedException("Device not connected!");
            }

            byte[] rxBuffer = new byte[256];

            // Only the first 64 bytes are filled here; the rest stay zero unless more chunks
            // follow.
            uint numBytesTransferred = deviceApi.ReadViaBulkTransfer(EndpointRx, MSG_LEN, ref rxBuffer);

            if (numBytesTransferred == 0)
            {
                // On an empty read the caller gets a fresh all-zero buffer, never partial data.
                rxBuffer = new byte[256];
            }
            else if (lastCommand == TonometerCommands.GetMeasurementData)
            {

                // Measurement replies span several chunks appended after this first one.
                ReadMoreTonometerUsbResponses(ref rxBuffer);
               
            }

            return rxBuffer;
        }

        /// <summary>
        /// PROT_v12_SC_23.4.2015 - Since v12 USB protocol messages are always 192 bytes long with possible payload only on the last 64 bytes.
        /// This method just receives three 64 byte chunks and puts them after each other to make a 192 byte chunk
        /// </summary>
        /// <param name="rxBuffer"></param>
        private void ReadMoreTonometerUsbResponses(ref byte[] rxBuffer)
        {
            // receive what the device has pending for us, if not enough the read function will block (if responding)
            for (int i = 0; i < 3; i++)
            {
                // Each extra chunk is requested with a DNCCommand, which also overwrites
                // lastCommand.
                SendCommand( TonometerCommands.DNCCommand );
                byte[] chunk = new byte[MSG_LEN];
                // Blocks until the device sends a chunk or the API read returns.
                uint numBytesTransferred = deviceApi.ReadViaBulkTransfer(EndpointRx, MSG_LEN, ref chunk);
                // Any short chunk discards everything read so far, including the first chunk.
                if (numBytesTransferred != MSG_LEN)
                {
                    //no more data or wrong data
                    rxBuffer = new byte[256];
                    break;
                    
                }

                // Chunks land at offsets 64, 128 and 192, filling the 256 byte buffer exactly.
                chunk.CopyTo(rxBuffer, (i + 1) * MSG_LEN);
            }
        }

        /// <summary>
        /// Formats the send buffer. It should start with with "#" which has a char value 35 (hex 23)
        /// Then it is followed by the rest of the contents.
        /// </summary>
        /// <param name="payload">The payload to be formatted.</param>
        /// <returns>Formatted contents in a new byte[] with size <see cref="MSG_LEN"/></returns>
        private byte[] MakeSendBuffer(byte[] payload)
        {
            byte[] buffer = new byte[MSG_LEN];

            // Copied from offset 2, so a payload over 62 bytes throws before the header is
            // written.
            payload.CopyTo(buffer, 2);
            buffer[0] = 35; // '#'
            // Length byte counts the two header bytes too, e.g. a one byte command gives 3.
            buffer[1] = (byte)(payload.Length + 2);

            return buffer;
        }
    }
}
