using System;
using System.Collections.Generic;
using System.Linq;
using Jalmebex.Domain;

namespace ZenneLix
{
    /// <summary>
    /// Everything the program keeps between runs: patients with their measurements, known
    /// devices and their loans, and the settings. It also hands out the ids of new objects.
    /// </summary>
    [Serializable]
    public class Model : IIdGenerator
    {
        /// <summary>
        /// How many patients a basic licence keeps.
        /// </summary>
        public const int BasicLicenseMaximumNumberOfPersons = 10;

        private long lastId;
        private List<string> ignoredLinkUpdateVersions = new List<string>();
        private List<string> ignoredDeviceUpdateVersions = new List<string>();

        public Model()
        {
            Persons = new List<Person>();
            DeviceDescriptions = new List<DeviceDescription>();
        }

        public List<Person> Persons { get; private set; }

        public List<DeviceDescription> DeviceDescriptions { get; private set; }

        /// <summary>
        /// The device plugged in now, null when there is none; not stored.
        /// </summary>
        [field: NonSerialized]
        public ConnectedDevice ConnectedDevice { get; set; }

        public string Locale { get; set; }

        public bool ShowBorrowingTab { get; set; }

        /// <summary>
        /// Set once a Pro device has been connected.
        /// </summary>
        public bool IsProLicense { get; set; }

        public int MaximumNumberOfPersons
        {
            get { return IsProLicense ? int.MaxValue : BasicLicenseMaximumNumberOfPersons; }
        }

        public int RegisterTrialCount { get; set; }

        public bool IsTA01Mode { get; set; }

        public bool IsTA01SetupMode { get; private set; }

        public string TA01SerialNumber { get; set; }

        public long GetNextId()
        {
            lock (this)
                return ++lastId;
        }

        /// <summary>
        /// Replaces the person with the same id, or adds a new one while the licence allows
        /// more persons; false when it doesn't.
        /// </summary>
        public bool UpdatePerson(Person person)
        {
            int index = Persons.FindIndex(p => p.Id == person.Id);
            if (index >= 0)
                Persons[index] = person;
            else if (Persons.Count < MaximumNumberOfPersons)
                Persons.Add(person);
            else
                return false;
            return true;
        }

        public void RemovePerson(Person person)
        {
            Persons.RemoveAll(p => p.Id == person.Id);
        }

        public bool IsPatientPersonalIdUsed(string personalId)
        {
            return Persons.Any(p => p.PersonalId == personalId);
        }

        /// <summary>
        /// The stored description of the device, or a new dummy one for a device not seen before.
        /// </summary>
        public DeviceDescription GetDeviceDescription(string serialNumber)
        {
            return DeviceDescriptions.FirstOrDefault(d => d.SerialNumber == serialNumber)
                ?? new DeviceDescription { SerialNumber = serialNumber, DeviceType = DeviceType.None, IsDummyDescription = true };
        }

        public void UpdateDevice(DeviceDescription deviceDescription)
        {
            UpdateDevice(deviceDescription, deviceDescription.SerialNumber);
        }

        /// <summary>
        /// Replaces the description stored under previousSerialNumber, or adds it.
        /// </summary>
        public void UpdateDevice(DeviceDescription deviceDescription, string previousSerialNumber)
        {
            int index = DeviceDescriptions.FindIndex(d => d.SerialNumber == previousSerialNumber);
            if (index >= 0)
                DeviceDescriptions[index] = deviceDescription;
            else
                DeviceDescriptions.Add(deviceDescription);
        }

        public bool IsDeviceRegisteredLocally(DeviceDescription deviceDescription)
        {
            return DeviceDescriptions.Exists(d => d.SerialNumber == deviceDescription.SerialNumber);
        }

        public void LoanDevice(Person lender, DeviceDescription deviceDescription, DateTime loanDate, DateTime returnDate, string notes)
        {
            var loan = new Loan { Lender = lender, Device = deviceDescription, LoanDate = loanDate, ReturnDate = returnDate, Notes = notes };
            deviceDescription.Loan = loan;
            lender.AddLoan(loan);
        }

        public void MoveLoan(Loan loan, Person newLender)
        {
            loan.Lender.RemoveLoan(loan);
            loan.Lender = newLender;
            newLender.AddLoan(loan);
        }

        public void RemoveLoan(Loan loan)
        {
            loan.Lender.RemoveLoan(loan);
            loan.Device.Loan = null;
        }

        public bool IsLinkUpdateVersionsIgnored(string version)
        {
            return ignoredLinkUpdateVersions.Contains(version);
        }

        public void AddIgnoredLinkUpdateVersions(string version)
        {
            ignoredLinkUpdateVersions.Add(version);
        }

        public bool IsDeviceUpdateVersionsIgnored(string version)
        {
            return ignoredDeviceUpdateVersions.Contains(version);
        }

        public void AddIgnoredDeviceUpdateVersions(string version)
        {
            ignoredDeviceUpdateVersions.Add(version);
        }
    }
}
