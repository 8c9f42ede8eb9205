/*
 * Reads the release-notes and registration server addresses from appSettings, using built-in
 * defaults when a key is absent. It then builds the registration server's endpoint URLs from that
 * base address.
 */
using System;
using System.Configuration;

namespace Jalmebex.Config
{
    public static class Urls
    {
        /// <summary>
        /// Plain http, unlike the registration server. Both addresses can be set in appSettings.
        /// </summary>
        public static readonly string ReleaseNotesServer = ConfigurationManager.AppSettings["ReleaseNotesServer"] ?? "http://www.releasenotes.example";
        /// <summary>
        /// This field must stay declared above the endpoint fields. Static initializers run in
        /// textual order, so placing it later would leave it null while they format, and the
        /// endpoint URLs would have no host.
        /// </summary>
        public static readonly string RegistrationServer = ConfigurationManager.AppSettings["RegistrationServer"] ?? "https://registration.example";

        //Query on register server
        public static readonly String FirmwareEventOnRegisterServer = String.Format("{0}/add-device-firmware-event", RegistrationServer);
        public static readonly String LinkUpdateQueryOnRegisterServer = String.Format("{0}/software-updates", RegistrationServer);
        public static readonly String RegisterDeviceOnRegisterServer = String.Format("{0}/register", RegistrationServer);
        public static readonly String QueryDeviceRegistrationOnRegisterServer = String.Format("{0}/query-registration", RegistrationServer);
    }
}
