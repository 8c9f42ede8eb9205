using System;
using WinUSBDeviceAPI;

namespace Jalmebex.Tonometer
{
    public enum DeviceListenerEvent
    {
        Connected,
        Disconnected,
    }

    /// <summary>
    /// Interface for communication with jalmeBex Home devices
    /// </summary>
    public interface ITonometerDeviceController
    {
        /// <summary>
        /// The command is sent as the single byte value of the enum member.
        /// </summary>
        uint SendCommand(TonometerCommands command);
        uint SendCommand(TonometerCommands command, String payload);
        uint SendCommand(TonometerCommands command, byte[] payload);
        byte[] ReceiveCommandResponse();

        bool IsConnected { get; }
        void Connect();
        void Disconnect();

        WinUsbDeviceApi DeviceApi { get; set; }
    }

    /// <summary>
    /// Currently available commands
    /// </summary>
    public enum TonometerCommands : byte
    {
        //READ BEHAVIOR
        GetMeasurementData = 0x4D, //M
        GetSerialNumber = 0x53, //S
        GetDateTime = 0x54, //T
        /// <summary>
        /// SetDateTime has the same byte as GetDateTime, so the two members are equal values: a
        /// switch cannot list both as cases, and converting either one back to a name may give the
        /// other.
        /// </summary>
        SetDateTime = 0x54, //T

        //WRITE BEHAVIOR
        ClearMeasurementData = 0x43, //C
        ResetDevice = 0x52, //R


        //FIRMWARE AND SOFTWARE VERSION READ BEHAVIOR
        GetSoftwareVersion = 0x56, //V in ASCII
        UpdateDeviceSoftware = 0x55, //U in ASCII
        setUpdate2 = 0x46, //F in ASCII, ends the software update

        //MULTI-CHUNK REPLIES
        DNCCommand = 0x44, //D in ASCII, asks for the next chunk of a reply

        //DEVICE STATUS BEHAVIOR
        Undefined = 0xFF,
    }

    /// <summary>
    /// Connection changes are delivered through these two callbacks, not through
    /// DeviceListenerEvent.
    /// </summary>
    public interface TonometerListener {
        void OnDeviceConnected();
        void OnDeviceDisconnected();
    }
}
