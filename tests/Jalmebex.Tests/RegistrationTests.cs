/*
 * Starts a RegistrationServer on port 5123 for each test, serving an updates folder and a
 * release_notes folder built in a fresh temp directory. It then drives the shared session's
 * registration and update managers against that server. Device registrations, device and program
 * updates, firmware event reports and the failure when the server is down are each checked.
 * Dispose stops the server before deleting the folder it serves.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Jalmebex.Domain;
using Xunit;
using ZenneLix;
using Server = RegistrationServer.RegistrationServer;

namespace Jalmebex.Tests
{
    /// <summary>
    /// The session's registration and update managers against the stand-in server on the port
    /// App.config names.
    /// </summary>
    public class RegistrationTests : IDisposable
    {
        /// <summary>
        /// Text that DownloadUpdate must give back character for character.
        /// </summary>
        private const string Firmware = ":0400000001020304F2\r\n:00000001FF\r\n";
        /// <summary>
        /// GetRandomFileName gives each test instance its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Server server;
        private readonly IRegistrationManager registration = TestSession.Instance.RegistrationManager;
        private readonly IUpdateManager updates = TestSession.Instance.UpdateManager;

        public RegistrationTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "updates"));
            Directory.CreateDirectory(Path.Combine(folder, "release_notes"));
            // The tests below expect versions 1.05 and 1.80, the numbers in these file names. The
            // release notes use the same base name as their update.
            File.WriteAllText(Path.Combine(folder, "updates", "JalmebexONE_1.05.hex"), Firmware);
            File.WriteAllBytes(Path.Combine(folder, "updates", "JalmebexLINK_1.80.exe"), new byte[] { 0x4D, 0x5A, 0, 0xFF });
            // The non-ASCII character checks that the release notes keep their encoding.
            File.WriteAllText(Path.Combine(folder, "release_notes", "JalmebexONE_1.05.txt"), "Faster start ä");
            server = new Server(5123, folder);
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RegisteredOwnersAreQueriedBackAndUnknownSerialsGetTheDummy()
        {
            // One owner registers as a person with every field filled, and one as a corporation
            // with a contact person.
            registration.RegisterDevice(new DeviceDescription { SerialNumber = "1501AC001", DeviceType = DeviceType.JalmebexOne, OwnerName = "Anna Berg",
                Email = "anna@example.com", Address = "Kuja 1", Country = "FI", PurchaseDate = new DateTime(2015, 4, 23), Telephone = "123", Notes = "eye clinic", RetailerName = "R7" });
            registration.RegisterDevice(new DeviceDescription { SerialNumber = "1501AD002", DeviceType = DeviceType.JalmebexHome, IsCorporation = true,
                OwnerName = "Clinic Oy", ContactPersonName = "Eero Aho" });

            // A dummy description, holding only the serial, version and type, is enough to fetch
            // the full registration.
            DeviceDescription person = registration.QueryDeviceRegistration(Dummy("1501AC001"));
            DeviceDescription company = registration.QueryDeviceRegistration(Dummy("1501AD002"));
            DeviceDescription unknown = Dummy("1501AC999");

            // The returned description is no longer a dummy. It keeps the queried software
            // version, and an unset contact person comes back as an empty string.
            Assert.Equal(new object[] { "1501AC001", "1.03", DeviceType.JalmebexOne, false, false, "Anna Berg", "", "anna@example.com", "Kuja 1", "FI", new DateTime(2015, 4, 23), "123", "eye clinic", "R7" },
                new object[] { person.SerialNumber, person.SoftwareVersion, person.DeviceType, person.IsDummyDescription, person.IsCorporation, person.OwnerName, person.ContactPersonName,
                    person.Email, person.Address, person.Country, person.PurchaseDate, person.Telephone, person.Notes, person.RetailerName });
            Assert.Equal(new object[] { true, "Clinic Oy", "Eero Aho" }, new object[] { company.IsCorporation, company.OwnerName, company.ContactPersonName });
            // For a serial the server does not know, the same dummy instance comes back.
            Assert.Same(unknown, registration.QueryDeviceRegistration(unknown));
        }

        [Fact]
        public void DeviceUpdateIsOfferedOnlyForAnOlderVersionWithItsReleaseNotes()
        {
            // The device reports 1.03, which is older than the 1.05 on offer.
            UpdatePackage package = updates.QueryDeviceUpdate(DeviceType.JalmebexOne, "1.03", "1501AC001");

            Assert.Equal("1.05", package.Version);
            Assert.Equal(Firmware, updates.DownloadUpdate(package));
            Assert.Equal("Faster start ä", updates.DownloadDeviceUpdateReleaseNotes(package));
            // A device already on 1.05 is offered nothing, and null is returned.
            Assert.Null(updates.QueryDeviceUpdate(DeviceType.JalmebexOne, "1.05", "1501AC001"));
        }

        [Fact]
        public void ProgramUpdateIsDownloadedToAFile()
        {
            // The program reports 1.73, which is older than 1.80.
            UpdatePackage package = updates.QueryLinkUpdate("1.73", "en");
            string path = updates.DownloadLinkUpdate(package);
            try
            {
                Assert.Equal("1.80", package.Version);
                Assert.EndsWith("JalmebexLINK_1.80.exe", path);
                Assert.Equal(new byte[] { 0x4D, 0x5A, 0, 0xFF }, File.ReadAllBytes(path));
            }
            finally
            {
                // The file is deleted in finally whatever the asserts do, because Dispose only
                // clears the test folder.
                File.Delete(path);
            }
        }

        [Fact]
        public void FirmwareEventIsRecordedAndAnIncompleteOneRefused()
        {
            // A report with a serial is accepted and recorded with the event "update".
            Assert.True(updates.NotifyDeviceFirmwareEvent("1501AC001", "1.05", true));
            // A report with an empty serial is refused. Single then also proves it was not
            // recorded.
            Assert.False(updates.NotifyDeviceFirmwareEvent("", "1.05", false));

            RegistrationServer.FirmwareEvent recorded = Assert.Single(server.FirmwareEvents);
            Assert.Equal(new[] { "1501AC001", "1.05", "update" }, new[] { recorded.SerialNumber, recorded.Version, recorded.Event });
        }

        [Fact]
        public void RegisteringWithTheServerDownGivesAWebExceptionWithoutResponse()
        {
            // With the server stopped the connection fails, so the WebException carries no HTTP
            // response.
            server.Stop();

            WebException e = Assert.Throws<WebException>(() => registration.RegisterDevice(Dummy("1501AC001")));
            Assert.Null(e.Response);
        }

        private static DeviceDescription Dummy(string serial)
        {
            // Only serial, version and type are set, and the description is marked as a dummy.
            return new DeviceDescription { SerialNumber = serial, SoftwareVersion = "1.03", DeviceType = DeviceType.JalmebexOne, IsDummyDescription = true };
        }
    }
}
