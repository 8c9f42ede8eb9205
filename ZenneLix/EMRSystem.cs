/*
 * Takes an external patient id and name from two command-line arguments, finds the Person in the
 * session model with that personal id, or creates one, and later exports measurement data for that
 * patient. Names are compared as multisets of lower-cased, space-separated words. When the id
 * matches but the names differ, no patient is chosen: both sides are recorded and
 * ForcePatientMatching is set, leaving Patient null until ProcessPatientMatching resolves the
 * conflict and saves the model. The export methods write GDT and CSV, or XML, files into a shared
 * export folder, and they do nothing while Patient is null.
 */
using System;
using System.IO;
using System.Linq;
using Jalmebex.Config;
using Jalmebex.Domain;
using DalvaTix;
using log4net;

namespace ZenneLix
{
    public class EMRSystem : IExternalSystem
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(EMRSystem));

        /// <summary>
        /// The names are split on single spaces with empty entries removed, so repeated or leading
        /// spaces never produce empty words.
        /// </summary>
        private static readonly char[] _patientNameSeparator = new[] { ' ' };

        private const string NAME = "EMR";

        /// <summary>
        /// Set by MatchPatient when a person with the same personal id has a different name. While
        /// it is true, Configure neither creates a patient nor throws, and Patient stays null.
        /// </summary>
        public bool ForcePatientMatching { get; private set; } 
        /// <summary>
        /// ExternalPersonalId, ExternalName and InternalPatient hold the conflict between
        /// MatchPatient and ProcessPatientMatching, which reads them to build or adjust the
        /// patient.
        /// </summary>
        public string ExternalPersonalId { get; private set; }
        public string ExternalName { get; private set; }
        public Person InternalPatient { get; private set; }

        public string ExternalSystemName
        {
            get { return NAME; }
        }

        public Person Patient { get; private set; }

        public bool AllowGUIConfigurationTab
        {
            get { return false; }
        }

        public bool AllowGUIPatientSelection
        {
            get { return false; }
        }

        public void Configure(string[] commandLineArgs)
        {
            _log.Debug("Configure");

            // Expects exactly an id and then a name. A wrong count, a null array or an empty value
            // all throw the same message key.
            if (commandLineArgs == null || commandLineArgs.Length != 2)
            {
                throw new ApplicationException("externalBadParameters");
            }

            String externalPatientId = commandLineArgs[0];
            String externalPatientName = commandLineArgs[1];

            if (String.IsNullOrEmpty(externalPatientId))
            {
                throw new ApplicationException("externalBadParameters");
            }

            if (String.IsNullOrEmpty(externalPatientName))
            {
                throw new ApplicationException("externalBadParameters");
            }

            // Patient is null here either because no person has this id, which leads to creation,
            // or because of a name conflict, which leaves ForcePatientMatching set.
            Patient = MatchPatient(externalPatientId, externalPatientName);

            if (Patient == null && !ForcePatientMatching)
            {
                Patient = CreatePatient(externalPatientId, externalPatientName);
            }

            // Creation failed because UpdatePerson returned false. In the conflict case both
            // checks are skipped, so the method ends normally with Patient null.
            if (Patient == null && !ForcePatientMatching)
            {
                throw new ApplicationException("externalPatientCreateError");                
            }

            Session.Instance.Model.ShowBorrowingTab = false;
        }

        /// <summary>
        /// Gives the new person the model's next id and the external id and name. It returns null
        /// when UpdatePerson reports failure, so callers can detect the error.
        /// </summary>
        private Person CreatePatient(String personalId, String userName)
        {
            Person person = new Person();
            person.Id = Session.Instance.Model.GetNextId();
            person.PersonalId = personalId;
            person.Name = userName;
            if (!Session.Instance.Model.UpdatePerson(person))
            {
                person = null;
            }
            return person;
        }

        /// <summary>
        /// Takes the first person whose PersonalId equals userId exactly, which is case-sensitive.
        /// When the model has no person list, it returns null and Configure creates a new patient.
        /// </summary>
        private Person MatchPatient(String userId, String userName)
        {
            if (Session.Instance.Model.Persons == null)
            {
                return null;
            }

            Person person = Session.Instance.Model.Persons.Where(p => p.PersonalId == userId).FirstOrDefault();

            // A found person with a null or empty name takes the external name and counts as a
            // match without any comparison.
            if (person != null && String.IsNullOrEmpty(person.Name))
            {
                person.Name = userName;
            }
            else if (person != null && person.Name != null)
            {

                // Example: a stored "Anna Maria Novak" against an external "novak  anna maria"
                // gives three lower-case words on each side, each occurring once, so they match.
                // "Anna Novak" against "Anna Anna Novak" fails on length.
                var parts = person.Name.Trim().ToLower().Split(_patientNameSeparator, StringSplitOptions.RemoveEmptyEntries);
                var partsExt = userName.Trim().ToLower().Split(_patientNameSeparator, StringSplitOptions.RemoveEmptyEntries);

                bool matching = false;
                if (parts.Length == partsExt.Length)
                {
                    matching = true;
                    foreach (string name in parts)
                    {
                        // Because the lengths are equal and every stored word occurs equally often
                        // on both sides, the two word multisets are identical. Word order is
                        // ignored, but repeated words must repeat the same number of times.
                        if (partsExt.Count(n => n == name) != parts.Count(n => n == name))
                        {
                            matching = false;
                            break;
                        }
                    }                    
                }

                // On a mismatch it remembers the stored person and the external data and returns
                // null, so Configure leaves the decision to ProcessPatientMatching.
                if (!matching)
                {
                    ForcePatientMatching = true;
                    InternalPatient = person;
                    person = null;
                    ExternalPersonalId = userId;
                    ExternalName = userName;
                }
            }

            return person;
        }

        /// <summary>
        /// Needs a prior conflict from MatchPatient. Overwrite deletes the stored person and
        /// creates a new one from the external data. ChangeId gives the stored person a new id from
        /// extraData and then creates the external patient. Any other action leaves Patient
        /// unchanged. In every case it saves the model and clears ForcePatientMatching.
        /// </summary>
        public void ProcessPatientMatching(ExternalPatientActionType action, PatientMatchingExtraData extraData)
        {
            _log.Debug("ProcessPatientMatching");

            if (action == ExternalPatientActionType.Overwrite)
            {
                Session.Instance.Model.RemovePerson(InternalPatient);
                InternalPatient = null;
                Patient = CreatePatient(ExternalPersonalId, ExternalName);
            }
            else if (action == ExternalPatientActionType.ChangeId)
            {
                // Moving the stored person to the new id frees the external id, so the newly
                // created patient is the only person holding it.
                InternalPatient.PersonalId = extraData.NewPersonalIdForChangeId;
                InternalPatient = null;
                Patient = CreatePatient(ExternalPersonalId, ExternalName);
            }
            Session.Instance.Persistence.SaveModel(Session.Instance.Model);
            ForcePatientMatching = false;
        }

        /// <summary>
        /// Copies the patient's name and id into data, makes sure the export folder exists, and
        /// writes GDT and CSV files. Their names carry today's date in dd.MM.yyyy form, so all
        /// exports on the same day use the same file names.
        /// </summary>
        public void ExportData(ExportData data, System.Globalization.CultureInfo ci, LocalizationAccessor localizer)
        {
            _log.Debug("Exporting data");

            if (Patient == null)
            {
                return;
            }

            data.Name = Patient.Name;
            data.PersonalId = Patient.PersonalId;
            // Builds CommonApplicationData\Jalmebex\Jalmebex LINK\export\ with a trailing
            // backslash, so the file name can be appended directly.
            string target = String.Format(@"{0}\{1}\{2}\" + @"export\",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Jalmebex",
                "Jalmebex LINK");
            if (!System.IO.Directory.Exists(target))
            {
                System.IO.Directory.CreateDirectory(target);
                _log.Info("Created Exporting target folder: " + target);
            }
            IDataExportManager exportMgr = new DataExportManager();
            exportMgr.ExportToGDT(data, String.Format(target + "JalmebexLink_output_{0}.gdt", DateTime.Today.ToString("dd.MM.yyyy")), localizer);
            exportMgr.ExportToCSV(data, String.Format(target + "JalmebexLink_output_{0}.csv", DateTime.Today.ToString("dd.MM.yyyy")), ci, localizer);
        }

        /// <summary>
        /// Uses the same patient check, folder and same-day naming as ExportData, but writes only
        /// an XML file.
        /// </summary>
        public void ExportDataToXml(ExportData data, System.Globalization.CultureInfo ci, LocalizationAccessor localizer)
        {
            _log.Debug("Exporting XML data");

            if (Patient == null)
            {
                return;
            }

            data.Name = Patient.Name;
            data.PersonalId = Patient.PersonalId;
            string target = String.Format(@"{0}\{1}\{2}\" + @"export\",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Jalmebex",
                "Jalmebex LINK");
            if (!System.IO.Directory.Exists(target))
            {
                System.IO.Directory.CreateDirectory(target);
                _log.Info("Created Exporting target folder: " + target);
            }
            IDataExportManager exportMgr = new DataExportManager();
            exportMgr.ExportToXML(data, String.Format(target + "JalmebexLink_output_{0}.xml", DateTime.Today.ToString("dd.MM.yyyy")), ci, localizer);
        }
    }
}
