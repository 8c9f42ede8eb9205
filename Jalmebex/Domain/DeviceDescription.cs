using System;

namespace Jalmebex.Domain
{
    /// <summary>
    /// A tonometer and its registration data. A description not confirmed by the registration
    /// server is a dummy.
    /// </summary>
    [Serializable]
    public class DeviceDescription : ICloneable
    {
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public DeviceType DeviceType { get; set; }
        public bool IsCorporation { get; set; }
        public string OwnerName { get; set; }
        public string ContactPersonName { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// The English country name.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// A year of 1 or less means unset.
        /// </summary>
        public DateTime PurchaseDate { get; set; }
        public string Notes { get; set; }
        public string Telephone { get; set; }
        public string RetailerName { get; set; }
        public bool IsDummyDescription { get; set; }
        public bool NotRegisteredLocally { get; set; }
        public bool RegistrationDataEntered { get; set; }
        public string Identifier { get; set; }
        public DateTime LastImportedMeasurement { get; set; }
        /// <summary>
        /// Null when the device is not lent.
        /// </summary>
        public Loan Loan { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
