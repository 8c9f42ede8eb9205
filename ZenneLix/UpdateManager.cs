/*
 * Asks an update server over HTTP for device firmware and LINK software updates, downloads
 * packages and release notes, and reports firmware events. Every request uses a fresh UTF-8
 * WebClient. Update queries go through BuildQueryUrl and QueryUpdate, and the JSON reply is mapped
 * through JsonUpdatePackageHolder into an UpdatePackage, or null when the reply mentions "no
 * updates" or "error". Like RegistrationManager, the constructor adds the certificate callback to
 * the process-wide ServicePointManager.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using Jalmebex.Config;
using Jalmebex.Domain;
using log4net;
using Newtonsoft.Json;

namespace ZenneLix
{
    /// <summary>
    /// Filled from the server's reply. Url also gives the release-notes file name and the local
    /// download file name.
    /// </summary>
    public class UpdatePackage
    {
        public String Version { get; set; }
        public String Url { get; set; }

        public Int32 Size { get; set; }
    }

    public class UpdateManager : IUpdateManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(UpdateManager));

        public UpdateManager()
        {
            ServicePointManager.ServerCertificateValidationCallback += TrustAllCertificatePolicy.CheckValidationResult;
        }

        /// <summary>
        /// A null or empty serial, or an unlisted device type, returns null without a request. The
        /// first four serial characters are sent with a dot after the second: "1234AB" becomes
        /// "12.34". A serial shorter than four characters makes Substring throw.
        /// </summary>
        public UpdatePackage QueryDeviceUpdate(DeviceType deviceType, String currentSoftwareVersion, String serialNumber)
        {
            _log.Debug("QueryDeviceUpdate");
            if (!String.IsNullOrEmpty(serialNumber))
            {
                switch (deviceType)
                {
                    case DeviceType.JalmebexOne:
                        return QueryUpdate("JalmebexONE", currentSoftwareVersion, serialNumber.Substring(0, 4).Insert(2, "."), null);
                    case DeviceType.JalmebexPro:
                        return QueryUpdate("JalmebexPRO", currentSoftwareVersion, serialNumber.Substring(0, 4).Insert(2, "."), null);
                    case DeviceType.JalmebexHome:
                        return QueryUpdate("JalmebexHOME", currentSoftwareVersion, serialNumber.Substring(0, 4).Insert(2, "."), null);
                }
            }
            return null;
        }

        public UpdatePackage QueryLinkUpdate(String currentSoftwareVersion, String locale)
        {
            _log.Debug("QueryLinkUpdate");
            Version operatingSystemVersion = Environment.OSVersion.Version;
            // Sends the OS major and minor version, such as "6.1", plus the locale.
            return QueryUpdate("JalmebexLINK", currentSoftwareVersion, operatingSystemVersion.Major + "." + operatingSystemVersion.Minor, locale);
        }

        public String DownloadUpdate(UpdatePackage updatePackage)
        {
            _log.Info("Downloading device update");

            // Returns the package content decoded as a UTF-8 string, whereas DownloadLinkUpdate
            // saves raw bytes to a file.
            return CreateWebClient().DownloadString(updatePackage.Url);
        }

        public String DownloadDeviceUpdateReleaseNotes(UpdatePackage updatePackage)
        {
            _log.Info("Downloading device update release notes");

            // The notes name comes from the package URL's file name with a txt extension, so a URL
            // ending "fw_1.2.zip" gives ReleaseNotesServer/release_notes/fw_1.2.txt. Any failure
            // returns null.
            try
            {
                String urlStart = Urls.ReleaseNotesServer;
                String zipFileName = Path.GetFileName(updatePackage.Url);
                String releaseNotesFile = Path.ChangeExtension(zipFileName, "txt");

                String url = String.Format("{0}/release_notes/{1}", urlStart, releaseNotesFile);

                byte[] releaseNotes = CreateWebClient().DownloadData(url);
                return Encoding.UTF8.GetString(releaseNotes);
            }
            catch
            {
                return null;
            }
        }

        public bool NotifyDeviceFirmwareEvent(String serialNumber, String version, bool update)
        {
            _log.Debug("NotifyDeviceFirmwareEvent");

            String url = Urls.FirmwareEventOnRegisterServer;

            // The event parameter is "update" when update is true and "registration" otherwise.
            // Values are appended as given.
            return ParseDeviceSoftwareUpdateNotifyResponse(CreateWebClient().DownloadString(url + "?serial_no=" + serialNumber + "&version=" + version + "&event=" + (update ? "update" : "registration")));
        }

        public String DownloadLinkUpdate(UpdatePackage updatePackage)
        {
            _log.Info("Downloading link update");

            // The file is named after the last URL segment inside the InternetCache folder, so a
            // URL ending "/setup.exe" is saved as setup.exe there.
            String target = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\" + updatePackage.Url.Substring(updatePackage.Url.LastIndexOf("/") + 1);

            // The whole package is held in memory first. File.Create then replaces any existing
            // file with the same name.
            byte[] fileContents = CreateWebClient().DownloadData(updatePackage.Url);
            FileStream fs = File.Create(target);
            fs.Write(fileContents, 0, fileContents.Length);
            fs.Flush();
            fs.Close();
            fs = null;

            return target;
        }

        /// <summary>
        /// Works like DownloadDeviceUpdateReleaseNotes: the package file name gets a txt extension
        /// under release_notes, and any failure returns null.
        /// </summary>
        public String DownloadLinkUpdateReleaseNotes(UpdatePackage updatePackage)
        {
            _log.Info("Downloading link update release notes");

            try
            {
                string urlStart = Urls.ReleaseNotesServer;
                string zipFileName = Path.GetFileName(updatePackage.Url);
                string releaseNotesFile = Path.ChangeExtension(zipFileName, "txt");

                String url = String.Format("{0}/release_notes/{1}", urlStart, releaseNotesFile);

                byte[] releaseNotes = CreateWebClient().DownloadData(url);
                return Encoding.UTF8.GetString(releaseNotes);
            }
            catch
            {
                return null;
            }
        }

        private UpdatePackage QueryUpdate(String updateType, String currentVersion, String operatingSystemVersion, String locale)
        {
            String url = BuildQueryUrl(updateType, currentVersion, operatingSystemVersion, locale);
            return ParseUpdatePackage(CreateWebClient().DownloadString(url));
        }

        private WebClient CreateWebClient()
        {
            return new WebClient {Encoding = Encoding.UTF8};
        }
        
        /// <summary>
        /// The text checks run before deserialization, so any reply containing "no updates" or
        /// "error" anywhere yields null. Otherwise the reply is read as an object with a "result"
        /// holding version, url and size.
        /// </summary>
        private UpdatePackage ParseUpdatePackage(String jsonResponse)
        {
            if (jsonResponse.Contains("no updates") || jsonResponse.Contains("error"))
            {
                return null;
            }

            JsonUpdatePackageHolder upd = JsonConvert.DeserializeObject<JsonUpdatePackageHolder>(jsonResponse);

            return new UpdatePackage {Version = upd.result.version, Size = upd.result.size, Url = upd.result.url};
        }

        private String BuildQueryUrl(String updateType, String currentVersion, String operatingSystemVersion, String locale)
        {
            // Gives base?type=…&currentVersion=…&operatingSystemVersion=…, with &locale=… added
            // only when locale is not null.
            String url = Urls.LinkUpdateQueryOnRegisterServer;

            return url + "?" + "type=" + updateType 
                              + "&" + "currentVersion=" + currentVersion
                              + "&" + "operatingSystemVersion=" + operatingSystemVersion
                              + (locale != null ? "&" + "locale=" + locale : "");
        }

        private bool ParseDeviceSoftwareUpdateNotifyResponse(String response)
        {
            // Any response that does not contain "error" counts as success.
            return !response.Contains("error");
        }
    }

    /// <summary>
    /// The lower-case property names follow the field names in the server's JSON reply.
    /// </summary>
    class JsonUpdatePackageHolder
    {
        public JsonUpdatePackageResultHolder result { get; set; }
    }

    class JsonUpdatePackageResultHolder
    {
        public String version { get; set; }
        public String url { get; set; }

        public Int32 size { get; set; }
    }
}
