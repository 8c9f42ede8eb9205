using System;
using Jalmebex.Domain;

namespace Jalmebex.DomainExt
{
    /// <summary>
    /// A loan as the lender view shows it.
    /// </summary>
    public class LoanExt : DomainExt
    {
        public LoanExt(Loan loan)
        {
            Loan = loan;
        }

        public Loan Loan { get; private set; }

        public Person Lender { get { return Loan.Lender; } }

        public DateTime LoaningDate { get { return Loan.LoanDate; } }

        public string AdditionalInformation { get { return Loan.Notes; } }
    }
}
