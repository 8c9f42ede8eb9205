using System;

namespace Jalmebex.Domain
{
    /// <summary>
    /// A device lent to a person.
    /// </summary>
    [Serializable]
    public class Loan
    {
        public Person Lender { get; set; }
        public DeviceDescription Device { get; set; }
        public DateTime LoanDate { get; set; }
        public DateTime ReturnDate { get; set; }
        public string Notes { get; set; }
    }
}
