/*
 * Holds a person's identity, corneal thickness values, measurements and loans, and lets another
 * person's values be copied in.
 */
using System;
using System.Collections.Generic;

namespace Jalmebex.Domain
{
    [Serializable]
    public class Person
    {
        #region Methods

        /// <summary>
        /// The two lists are assigned by reference, so afterwards both persons share the same
        /// Measurements and Loans lists, and a change through one shows in the other.
        /// </summary>
        public void CopyFrom(Person other)
        {
            Id = other.Id;
            Name = other.Name;
            PersonalId = other.PersonalId;
            RightCorneaThickness = other.RightCorneaThickness;
            LeftCorneaThickness = other.LeftCorneaThickness;
            Measurements = other.Measurements;
            Loans = other.Loans;
            Telephone = other.Telephone;
            NameWithPersonalId = other.NameWithPersonalId;
        }

        public void AddLoan(Loan loan)
        {
            // Loans can be null until the first loan, so the list is created here.
            if (Loans == null)
            {
                Loans = new List<Loan>();
            }
            Loans.Add(loan);
        }

        /// <summary>
        /// Needs Loans to be already created, for example by AddLoan.
        /// </summary>
        public void RemoveLoan(Loan loan)
        {
            Loans.Remove(loan);
        }

        #endregion

        #region Properites

        public long Id { get; set; }

        public string Name { get; set; }

        public string PersonalId { get; set; }

        public string NameWithPersonalId { get; set; }

        public int RightCorneaThickness { get; set; }

        public int LeftCorneaThickness { get; set; }

        public List<Measurement> Measurements { get; set; }

        public List<Loan> Loans { get; set; }

        public String Telephone { get; set; }

        #endregion

    }
}
