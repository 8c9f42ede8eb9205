/*
 * Wraps a domain Person for data binding. Name and PersonalId are held in local fields and are
 * copied to the Person only when no other model person with a different Id has the same name and
 * personal id; null and empty ids count as equal. Setters raise change notifications for their own
 * property and for the values derived from it, such as PersonData and IsCorneaInformationValid.
 * The underline properties split PersonData around a case-insensitive match into before, match and
 * after parts. Static members read persons from, and update persons through,
 * Session.Instance.Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Jalmebex.Util;
using ZenneLix;
using System.Collections.ObjectModel;

namespace Jalmebex.DomainExt
{
    public class PersonExt : DomainExt, IComparable
    {
        private Jalmebex.Domain.Person p;
        private static Localizer localizer = new Localizer();

        public Jalmebex.Domain.Person Person { get { return p; } }
        public String name;
        /// <summary>
        /// Name is set first, while personalId is still null, so its duplicate check matches stored
        /// persons with this name and an empty PersonalId. Setting PersonalId next runs the check
        /// again with the real id. For example, with "Ann" and "123", the final status depends only
        /// on the check made with "123".
        /// </summary>
        public PersonExt(Jalmebex.Domain.Person person)
        {
            p = person;
            Name = person.Name;
            PersonalId = person.PersonalId;
        }

        public long Id
        {
            get { return p.Id; }
            set { p.Id = value;}
        }

        public String Name 
        { 
            get {
                return name;
            } 
            set 
            {
                name = value;
                // CheckDuplicate skips persons with the wrapped Person's Id, so a person already
                // in the model is not counted against itself.
                IsDuplicatePerson = CheckDuplicate();
                // On a duplicate, the UI shows the new name in the local field while p.Name keeps
                // its previous value.
                if (!IsDuplicatePerson)
                    p.Name = value; 
                OnPropertyChanged("Name");
                OnPropertyChanged("PersonData");
            } 
        }

        private bool isDuplicatePerson;
        public bool IsDuplicatePerson
        {
            get { return isDuplicatePerson; }
            set
            {
                // Notifies only on a real change, so repeated checks that give the same result
                // raise no event.
                if (isDuplicatePerson != value)
                {
                    isDuplicatePerson = value;
                    OnPropertyChanged("IsDuplicatePerson");
                }
            }
        }

        private string personalId;
        public String PersonalId 
        { 
            get {
                return personalId;
            } 
            set 
            {
                personalId = value;
                IsDuplicatePerson = CheckDuplicate();
                // A name held back as a duplicate goes to the domain Person with the PersonalId
                // once the pair is unique.
                if (!IsDuplicatePerson)
                {
                    p.PersonalId = value;
                    p.Name = Name;
                }
                OnPropertyChanged("PersonalId");
                OnPropertyChanged("PersonData");
            } 
        }

        public int RightCorneaThickness
        { 
            get
            {
                return p.RightCorneaThickness; 
            }
            set 
            { 
                p.RightCorneaThickness = value; 
                // IsCorneaInformationValid has no setter of its own, so both thickness setters
                // raise its notification.
                OnPropertyChanged("IsCorneaInformationValid");
                OnPropertyChanged("RightCorneaThickness"); 
            }
        }

        public int LeftCorneaThickness
        { 
            get 
            { 
                return p.LeftCorneaThickness; 
            }
            set 
            {
                p.LeftCorneaThickness = value;
                OnPropertyChanged("IsCorneaInformationValid");
                OnPropertyChanged("LeftCorneaThickness");
            }
        }

        /// <summary>
        /// True only when both sides are nonzero. For example, left 540 and right 0 gives false.
        /// </summary>
        public Boolean IsCorneaInformationValid {get{return p.LeftCorneaThickness != 0 && p.RightCorneaThickness!=0;}}
        public List<Jalmebex.Domain.Measurement> Measurements 
        {
            get { return p.Measurements; }
            set { p.Measurements = value; }
        }

        public String Telephone
        {
            get { return p.Telephone; }
            // Writes straight to the Person; unlike Name and PersonalId, it has no local copy and
            // no duplicate check.
            set { p.Telephone = value; OnPropertyChanged("Telephone"); }
        }

        public string PersonData
        {
            get
            {
                return Name + " - " + PersonalId;
            }
        }

        public string BeforePersonDataUnderline
        {
            get
            {
                if (String.IsNullOrEmpty(PersonDataUnderline))
                    return PersonData;

                // Example: PersonData "Ann Lee - 123" with underline "lee" finds index 4, so this
                // returns "Ann ", the match is "Lee" and the after part is " - 123".
                return PersonData.Substring(0, PersonData.ToLower().IndexOf(PersonDataUnderline.ToLower()));
            }
        }

        private string personDataUnderLine = "";
        public string PersonDataUnderline
        {
            get
            {
                // Returns the matched slice in PersonData's own casing, e.g. "Cd". An empty
                // underline, or one that PersonData no longer contains, gives "".
                int index = PersonData.ToLower().IndexOf(personDataUnderLine.ToLower());
                if (index < 0)
                    return "";
                return PersonData.Substring(index, personDataUnderLine.Length);
            }
            set
            {
                personDataUnderLine = value;
                OnPropertyChanged("PersonDataUnderline");
                OnPropertyChanged("BeforePersonDataUnderline");
                OnPropertyChanged("AfterPersonDataUnderline");
            }
        }

        public string AfterPersonDataUnderline
        {
            get
            {
                // Empty means no match, and BeforePersonDataUnderline then already holds the whole
                // PersonData.
                if (String.IsNullOrEmpty(PersonDataUnderline))
                    return "";

                return PersonData.Substring(PersonData.ToLower().IndexOf(PersonDataUnderline.ToLower()) + PersonDataUnderline.Length);
            }
        }

        public static IEnumerable<PersonExt> Persons
        {
            get {
                // Each read builds new wrappers, each running its own duplicate checks, sorts them
                // with CompareTo, and returns a new collection, so results from separate reads
                // share no instances.
                List<PersonExt> personList = Session.Instance.Model.Persons.Select(p => new PersonExt(p)).ToList<PersonExt>();
                personList.Sort();
                return new ObservableCollection<PersonExt>(personList);
            }
        }

        public static Boolean UpdatePerson(PersonExt person)
        {
            // Passes the wrapped domain Person, not this wrapper, and returns the model's result.
            return Session.Instance.Model.UpdatePerson(person.Person);
        }

        /// <summary>
        /// Returns the text after the last space: "Ann Lee" gives "Lee", "Ann" gives "Ann", and
        /// "Ann " gives "".
        /// </summary>
        public static String GetLastname(String name)
        {
            if (name.LastIndexOf(' ') == -1)
                return name;

            return name.Substring(name.LastIndexOf(' ') + 1);
        }

        /// <summary>
        /// Names start with "-" so that CompareTo sorts them after real names. numberOfPatient 3
        /// gives "- &lt;newPatient&gt; 3 -", and 1 or less gives "- &lt;newPatient&gt; -". Setting
        /// PersonalId to "" after the Id reruns the duplicate check for that Id.
        /// </summary>
        public static PersonExt MakeNewPatientExt(int numberOfPatient)
        {
            PersonExt person = new PersonExt(new Jalmebex.Domain.Person());
            person.Name = "- " + localizer["newPatient"];
            if (numberOfPatient > 1)
                person.Name += " " + numberOfPatient.ToString() + " -";
            else
                person.Name += " -";

            person.Id = Session.Instance.Model.GetNextId();
            person.PersonalId = "";
            return person;
        }

        protected Boolean CheckDuplicate()
        {
            IEnumerable<Jalmebex.Domain.Person> personList = Session.Instance.Model.Persons;
            // A match needs an equal name, an equal or both-empty PersonalId, and a different Id.
            return personList.Count(p =>
                (p.Name == Name)
                && (p.PersonalId == PersonalId || (String.IsNullOrEmpty(p.PersonalId) && String.IsNullOrEmpty(PersonalId)))
                && (p.Id != Person.Id)) > 0;
        }

        /// <summary>
        /// Reassigns through the setters so that notifications fire and duplicate status is
        /// recomputed. Name is checked against the old local PersonalId until PersonalId is set
        /// last.
        /// </summary>
        public void RefreshFromModel()
        {
            Name = Person.Name;
            Telephone = Person.Telephone;
            RightCorneaThickness = Person.RightCorneaThickness;
            LeftCorneaThickness = Person.LeftCorneaThickness;
            PersonalId = Person.PersonalId;
        }

        public int CompareTo(object obj)
        {
            PersonExt other = obj as PersonExt;
            // Sort order: null names go last, then names starting with "-" (placeholder patients),
            // and everything else compares by name, placeholders among themselves too.
            if (this.Name == null)
                return other.Name == null ? 0 : 1;
            else if (other.Name == null)
                return -1;
            else if (this.Name.StartsWith("-"))
                return other.Name.StartsWith("-") ? this.Name.CompareTo(other.Name) : 1;
            else if (other.Name.StartsWith("-"))
                return -1;
            else
                return this.Name.CompareTo(other.Name);
        }
    }
}
