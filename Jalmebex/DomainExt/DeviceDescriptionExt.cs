/*
 * Wraps a DeviceDescription for a WPF registration form: most properties pass straight through to
 * the wrapped object and raise change notifications so bound fields and flags such as IsSendable
 * refresh. The country is stored as its English name but shown and entered in the current UI
 * language. Two name-to-code tables, rebuilt whenever the shared localizer changes, translate
 * between the two through the code they share. A stored country that neither table knows is kept
 * by adding it as a placeholder with a null code, which makes IsValidCountry false. The editable
 * state is held in two flags that the setters of IsEditable and IsNotEditable write in different
 * ways.
 */
using System.Collections.Generic;
using System.Linq;
using Jalmebex.Domain;
using ZenneLix;
using System;
using Jalmebex.Util;
using Jalmebex.View;
using Jalmebex.Properties;

namespace Jalmebex.DomainExt
{
    public class DeviceDescriptionExt : DomainExt
    {
        /// <summary>
        /// Shared by all instances; its PropertyChanged event signals a language change, and its
        /// culture formats and parses the purchase date.
        /// </summary>
        private static Localizer localizer = new Localizer();

        /// <summary>
        /// Maps each country name in the current UI language to its code and serves as the list of
        /// choices; a change assigns a new table and announces CountryNames.
        /// </summary>
        public Dictionary<string, string> CountryNames { get; set; }
        /// <summary>
        /// Maps each English country name to its code; its keys are the form kept in
        /// DeviceDescription.Country.
        /// </summary>
        public Dictionary<string, string> internalCountryNames;
        private DeviceDescription deviceDescription;
        private bool isEditable;
        private bool isNotEditable;
        /// <summary>
        /// Null when the description has no loan.
        /// </summary>
        private LoanExt loanExt;

        public DeviceDescriptionExt(DeviceDescription deviceDescription)
        {
            if (deviceDescription.Loan != null)
                loanExt = new LoanExt(deviceDescription.Loan);
            this.deviceDescription = deviceDescription;
            // Both tables must exist before UpdateInvalidCountryNames runs at the end, since it
            // reads them and Country converts through them.
            CountryNames = GetLocalizedCountryNames(null);
            internalCountryNames = GetLocalizedCountryNames("en");
            // Each instance adds a handler to the shared static localizer's event. On a language
            // change both tables are rebuilt from scratch, which drops any placeholder, and
            // RequiredPropertyChanged then re-announces Country so its text shows in the new
            // language.
            localizer.PropertyChanged += (s, e) =>
            {
                internalCountryNames = GetLocalizedCountryNames("en");
                CountryNames = GetLocalizedCountryNames(null);
                // The rebuilt tables get the placeholder of an unknown stored country again.
                UpdateInvalidCountryNames(deviceDescription.Country);
                OnPropertyChanged("CountryNames");
                RequiredPropertyChanged();
            };
            UpdateInvalidCountryNames(deviceDescription.Country);
        }

        public DeviceDescription DeviceDescription
        {
            get
            {
                return deviceDescription;
            }
        }

        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                // Both flags are set together, so after this setter IsNotEditable reads false
                // whatever the value; IsSendable and IsPurchaseDateEditable are announced because
                // they read IsEditable.
                isEditable = value;
                isNotEditable = !value;
                OnPropertyChanged("IsNotEditable");
                OnPropertyChanged("IsEditable");
                OnPropertyChanged("IsSendable");
                OnPropertyChanged("IsPurchaseDateEditable");
            }
        }

        public bool IsNotEditable
        {
            get
            {
                // True only while both flags are false: a new form, a failed Save (IsEditable set
                // false, then IsNotEditable set false) or a Pro licence's own registration. This
                // is when the Change button shows. The IsEditable setter sets the two flags to
                // opposite values, so after it alone this is false.
                return !isEditable && !isNotEditable;
            }
            set
            {
                // Writes only the second flag and leaves isEditable as it is.
                isNotEditable = value;
                OnPropertyChanged("IsEditable");
                OnPropertyChanged("IsNotEditable");
            }
        }

        public string Address
        {
            get
            {
                return deviceDescription.Address;
            }

            set
            {
                deviceDescription.Address = value;
                RequiredPropertyChanged();
            }
        }

        /// <summary>
        /// OwnerIsPerson, OwnerIsCorporation and IsCorporation all read and write the same
        /// IsCorporation flag; RequiredPropertyChanged announces both owner options and the two
        /// missing-name flags, which depend on it.
        /// </summary>
        public bool OwnerIsPerson
        {
            get
            {
                return !deviceDescription.IsCorporation;
            }
            set
            {
                deviceDescription.IsCorporation = !value;
                RequiredPropertyChanged();
            }
        }

        public bool OwnerIsCorporation
        {
            get
            {
                return deviceDescription.IsCorporation;
            }
            set
            {
                deviceDescription.IsCorporation = value;
                RequiredPropertyChanged();
            }
        }

        public string ContactPersonName
        {
            get
            {
                return deviceDescription.ContactPersonName;
            }
            set
            {
                deviceDescription.ContactPersonName = value;
                RequiredPropertyChanged();
            }
        }

        /// <summary>
        /// Getter example: for a stored English name whose code is c, it returns the
        /// current-language name whose code is c. The setter runs the same lookup the other way,
        /// then registers a placeholder if the stored name is unknown.
        /// </summary>
        public string Country
        {
            get
            {
                return ConvertCountryName(deviceDescription.Country, internalCountryNames, CountryNames);
            }

            set
            {
                deviceDescription.Country = ConvertCountryName(value, CountryNames, internalCountryNames);
                RequiredPropertyChanged();
                // Re-checks the newly stored name; if a placeholder was left from an earlier
                // unknown name, the display table is rebuilt without it.
                UpdateInvalidCountryNames(deviceDescription.Country);
            }
        }

        public bool IsValidCountry
        {
            get
            {
                // The dictionary indexer throws on a name missing from the table, so this relies
                // on UpdateInvalidCountryNames having added any unknown stored name with a null
                // code, which then reads as invalid.
                return deviceDescription.Country != null && internalCountryNames[deviceDescription.Country] != null;
            }
        }

        public bool IsTA01Mode
        {
            get
            {
                return Session.Instance.Model.IsTA01Mode;
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return deviceDescription.DeviceType;
            }

            set
            {
                deviceDescription.DeviceType = value;
            }
        }

        public string Email
        {
            get
            {
                return deviceDescription.Email;
            }

            set
            {
                deviceDescription.Email = value;
            }
        }

        public bool IsCorporation
        {
            get
            {
                return deviceDescription.IsCorporation;
            }

            set
            {
                deviceDescription.IsCorporation = value;
                RequiredPropertyChanged();
            }
        }

        public string OwnerName
        {
            get
            {
                return deviceDescription.OwnerName;
            }

            set
            {
                deviceDescription.OwnerName = value;
                RequiredPropertyChanged();
            }
        }

        public bool OwnerNameMissing
        {
            get
            {
                // A missing owner name counts only for a person, and a missing contact name
                // (below) only for a corporation, so at most one of the two flags is ever true.
                return String.IsNullOrEmpty(deviceDescription.OwnerName) && !(deviceDescription.IsCorporation);
            }
        }

        public bool ContactPersonNameMissing
        {
            get
            {
                return String.IsNullOrEmpty(deviceDescription.ContactPersonName) && deviceDescription.IsCorporation;
            }
        }

        public string PurchaseDate
        {
            get
            {
                // Year 1 is DateTime's default value, taken here as no date set and shown as an
                // empty field.
                if (deviceDescription.PurchaseDate.Year <= 1)
                {
                    return "";
                }
                return deviceDescription.PurchaseDate.Date.ToString(localizer.CultureInfo.DateTimeFormat.ShortDatePattern, localizer.CultureInfo);
            }
            set
            {
                // Parses in the localizer's culture and throws FormatException on text it can't
                // read; unlike PurchaseDateTime it raises no change notification.
                deviceDescription.PurchaseDate = DateTime.Parse(value, localizer.CultureInfo);
            }
        }

        public DateTime PurchaseDateTime
        {
            get
            {
                return deviceDescription.PurchaseDate;
            }
            set
            {
                deviceDescription.PurchaseDate = value;
                this.OnPropertyChanged("PurchaseDateTime");
                this.OnPropertyChanged("PurchaseDate");
            }
        }

        public string RetailerName
        {
            get
            {
                return deviceDescription.RetailerName;
            }

            set
            {
                deviceDescription.RetailerName = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return deviceDescription.SerialNumber;
            }

            set
            {
                deviceDescription.SerialNumber = value;
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return deviceDescription.SoftwareVersion;
            }

            set
            {
                deviceDescription.SoftwareVersion = value;
            }
        }

        public string Telephone
        {
            get
            {
                return deviceDescription.Telephone;
            }

            set
            {
                deviceDescription.Telephone = value;
            }
        }

        public bool NotRegisteredLocally
        {
            get
            {
                return deviceDescription.NotRegisteredLocally;
            }

            set
            {
                deviceDescription.NotRegisteredLocally = value;
                OnPropertyChanged("NotRegisteredLocally");
                OnPropertyChanged("IsRegistered");
                OnPropertyChanged("IsPurchaseDateEditable");
            }
        }

        public string Identifier
        {
            get
            {
                return deviceDescription.Identifier;
            }

            set
            {
                deviceDescription.Identifier = value;
                this.OnPropertyChanged("Identifier");
            }
        }

        public bool IsPurchaseDateEditable
        {
            get
            {
                // The purchase date can be edited only in edit mode on a dummy description.
                return IsEditable && deviceDescription.IsDummyDescription;
            }
        }

        public bool IsRegistered
        {
            get
            {
                // A dummy description counts as registered only when it is flagged as not
                // registered locally.
                return !deviceDescription.IsDummyDescription || NotRegisteredLocally;
            }
        }

        public bool IsSendable
        {
            get
            {
                // Sending needs an owner name for a person or a contact name for a corporation, a
                // non-empty address, a country with a known code, and edit mode.
                return !OwnerNameMissing && !String.IsNullOrEmpty(Address) && (IsValidCountry) && IsEditable && !(ContactPersonNameMissing);
            }
        }

        public LoanExt Loan
        {
            get
            {
                return loanExt;
            }
            set
            {
                this.loanExt = value;
                OnPropertyChanged("Loan");
                OnPropertyChanged("LoaningDate");
                OnPropertyChanged("AdditionalInformation");
            }
        }

        public bool IsConnected
        {
            get
            {
                // Compares serial numbers, so this is true for any description whose serial
                // matches the device connected now; it is never announced and is read afresh on
                // each access.
                return Session.Instance.Model.ConnectedDevice != null && Session.Instance.Model.ConnectedDevice.DeviceDescription.SerialNumber == this.SerialNumber;
            }
        }

        protected string ConvertCountryName(string name, Dictionary<string, string> sourceNames, Dictionary<string, string> targetNames)
        {
            // Returns the name unchanged when it is null or a placeholder with a null code; a name
            // missing from sourceNames makes the indexer throw.
            if (name == null || sourceNames[name] == null)
            {
                return name;
            }
            else
            {
                // Finds the target entry with the same code and returns its name; if no entry has
                // that code the default pair yields null, and more than one match makes
                // SingleOrDefault throw.
                return targetNames.SingleOrDefault(cn => cn.Value == sourceNames[name]).Key;
            }
        }

        protected void UpdateInvalidCountryNames(string name)
        {
            // An unknown name makes both tables rebuild and take it as a key with a null code, so
            // it can still be shown and selected while IsValidCountry reads false.
            if (name != null && !internalCountryNames.ContainsKey(name))
            {
                CountryNames = GetLocalizedCountryNames(null);
                internalCountryNames = GetLocalizedCountryNames("en");
                CountryNames[name] = null;
                internalCountryNames[name] = null;
                OnPropertyChanged("CountryNames");
            }
            else if (CountryNames.ContainsValue(null))
            {
                CountryNames = GetLocalizedCountryNames(null);
                OnPropertyChanged("CountryNames");
            }
        }

        /// <summary>
        /// Announces every property tied to the required fields and the sending check, so a setter
        /// for owner, contact, country or address refreshes them all in one call.
        /// </summary>
        protected void RequiredPropertyChanged()
        {
            OnPropertyChanged("OwnerName");
            OnPropertyChanged("OwnerNameMissing");
            OnPropertyChanged("OwnerIsCorporation");
            OnPropertyChanged("OwnerIsPerson");
            OnPropertyChanged("ContactPersonName");
            OnPropertyChanged("ContactPersonNameMissing");
            OnPropertyChanged("Country");
            OnPropertyChanged("IsValidCountry");
            OnPropertyChanged("IsSendable");
            OnPropertyChanged("Address");
        }


        protected Dictionary<string, string> GetLocalizedCountryNames(string locale)
        {
            Dictionary<string, string> countryNames;

            // A null locale takes strings in the localizer's current language; a given locale
            // reads that language, which in this class is always "en".
            if (locale == null)
                countryNames = localizer.GetAllStringsIdContaining("_language");
            else
                countryNames = localizer.GetAllStringsIdContaining("_language", locale);

            // Each string whose id contains "_language" becomes an entry from its text to the part
            // of the id before the first underscore. For example, an id "ab_language" with text
            // "Name" gives "Name" -> "ab". Two ids with the same text make ToDictionary throw.
            return
            (from cn in countryNames orderby cn.Value select cn).ToList()
            .ConvertAll(cn => new KeyValuePair<string, string>(cn.Key.Substring(0, cn.Key.IndexOf("_")), cn.Value))
            .ToDictionary(ck => ck.Value, cc => cc.Key);
        }


    }
}
