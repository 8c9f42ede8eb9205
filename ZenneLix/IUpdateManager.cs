using Jalmebex.Domain;

namespace ZenneLix
{
    /// <summary>
    /// IUpdateManager a common interface for updating operations that will implement firmware update logic using the weebservice. 
    /// </summary>
    public interface IUpdateManager
    {
        /// <summary>
        /// Queries for device update with the given parameters
        /// </summary>
        /// <param name="deviceType">Hardware type</param>
        /// <param name="currentSoftwareVersion">Current software running on the connected device</param>
        /// <param name="serialNumber">Serial number of the device</param>
        /// <returns>An update package that contains information related to the queried device. 
        /// An empty package might be returned as well</returns>
        UpdatePackage QueryDeviceUpdate(DeviceType deviceType, string currentSoftwareVersion, string serialNumber);

        /// <summary>
        /// Queries for an update related to the software that jalmeBex user is currently using
        /// </summary>
        /// <param name="currentSoftwareVersion">Current version of the software</param>
        /// <param name="locale">Language of the user</param>
        /// <returns>An update package that contains information related to the queried
        /// software, empty package might be returned as well</returns>
        UpdatePackage QueryLinkUpdate(string currentSoftwareVersion, string locale);

        /// <summary>
        /// Downloads the files from the given update package
        /// </summary>
        /// <param name="updatePackage">Update paket which contains information about the files to download 
        /// and their size for verification</param>
        /// <returns>Path for the downloaded files</returns>
        string DownloadUpdate(UpdatePackage updatePackage);

        /// <summary>
        /// Downloads the release notes related to the given update package
        /// </summary>
        /// <param name="updatePackage">Update paket that is related to queried device update</param>
        /// <returns>Path to the release notes file</returns>
        string DownloadDeviceUpdateReleaseNotes(UpdatePackage updatePackage);

        /// <summary>
        /// Downloads the software update related to the given update package
        /// </summary>
        /// <param name="updatePackage">Update paket which contains information about the files to download
        /// and their size for verification</param>
        /// <returns>Path for the downloaded firmware update files</returns>
        string DownloadLinkUpdate(UpdatePackage updatePackage);

        /// <summary>
        /// Downloads theliink update release notes
        /// </summary>
        /// <param name="updatePackage">Update paket that is related to queried link update</param>
        /// <returns>Path to the downloaded release note file</returns>
        string DownloadLinkUpdateReleaseNotes(UpdatePackage updatePackage);
        
        /// <summary>
        /// Notifies the device firmware update event.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="version">The version.</param>
        /// <param name="update">Whether update was done.</param>
        bool NotifyDeviceFirmwareEvent(string serialNumber, string version, bool update);
    }
}
