using System;

namespace Jalmebex.Config
{
    public static class Urls
    {
        /// <summary>
        /// Plain http, unlike the registration server.
        /// </summary>
        public const  string ReleaseNotesServer = "http://www.releasenotes.example";
        public const string RegisterationServer = "https://registration.example";

        //Query on register server
        public static readonly String FirmwareEventOnRegisterServer = String.Format("{0}/add-device-firmware-event", RegisterationServer);
        public static readonly String LinkUpdateQueryOnRegisterServer = String.Format("{0}/software-updates", RegisterationServer);
        public static readonly String RegisterDeviceOnRegisterServer = String.Format("{0}/register", RegisterationServer);
        public static readonly String QueryDeviceRegistrationOnRegisterServer = String.Format("{0}/query-registration", RegisterationServer);
    }
}
