/*
 * Tests the session layer. It covers saving and loading the model with a backup, the basic
 * licence's cap on persons, merging imported measurements, and starting the EMR external system
 * with patient matching. Some tests use a fresh Model; others use the process-wide TestSession
 * model, and the persons they create there get "T-" ids. Dispose removes those persons and deletes
 * the temp folder if a test created it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalmebex.Domain;
using Xunit;
using ZenneLix;

namespace Jalmebex.Tests
{
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// Dispose checks that this folder exists before deleting it, because only some tests cause
        /// it to exist.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));
        private readonly List<Person> created = new List<Person>();

        public void Dispose()
        {
            // The model is one per process: persons a test made are taken out again.
            foreach (var person in TestSession.Instance.Model.Persons.Where(p => p.PersonalId != null && p.PersonalId.StartsWith("T-")).ToList())
                TestSession.Instance.Model.RemovePerson(person);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private static Measurement Reading(string serial, int minute, float right)
        {
            // Readings sit at minute offsets from one fixed time, so two calls with the same
            // minute and serial match as the same device reading.
            var time = new DateTime(2024, 3, 1, 10, 0, 0).AddMinutes(minute);
            // Ids come from the shared model. Only the right eye minimum is filled.
            return new Measurement { Id = TestSession.Instance.Model.GetNextId(), DeviceInstance = serial, TimeOfMeasurement = time, RightEyeTimeOfMeasurement = time, RightEyePressureMin = Kinet.Option<float?>.Some(right) };
        }

        private static Person Patient(string personalId, string name)
        {
            // A null name matches any name. SingleOrDefault throws if two persons match.
            return TestSession.Instance.Model.Persons.SingleOrDefault(p => p.PersonalId == personalId && (name == null || p.Name == name));
        }

        [Fact]
        public void ModelIsSavedLoadedAndBackedUp()
        {
            var persistence = new Persistence(folder);
            var model = new Model();
            var person = new Person { Id = model.GetNextId(), Name = "Anna", Measurements = new List<Measurement> { Reading("1234CD567", 0, 15) } };
            Assert.True(model.UpdatePerson(person));
            model.UpdateDevice(new DeviceDescription { SerialNumber = "1234CD567", DeviceType = DeviceType.JalmebexOne });
            // Set on the saved model so the load can show that it is not kept.
            model.ConnectedDevice = new ConnectedDevice();

            persistence.SaveModel(model);
            persistence.BackupModel(model);
            // The model has been saved and backed up before this load.
            var loaded = persistence.LoadModel();

            Assert.Equal("Anna", loaded.Persons.Single().Name);
            Assert.Equal(15f, loaded.Persons.Single().Measurements.Single().RightEyePressureMin.Value);
            Assert.True(loaded.IsDeviceRegisteredLocally(new DeviceDescription { SerialNumber = "1234CD567" }));
            // The connected device is not restored.
            Assert.Null(loaded.ConnectedDevice);
            // The id counter continues above the ids already saved, so new ids do not clash.
            Assert.True(loaded.GetNextId() > person.Id);
            // A model file that can't be read gives way to the backup.
            File.WriteAllText(persistence.ModelFile, "broken");
            // The model file now holds unreadable text, and LoadModel must still return the saved
            // person.
            Assert.Equal("Anna", persistence.LoadModel().Persons.Single().Name);
        }

        [Fact]
        public void BasicLicenceCapsThePatients()
        {
            var model = new Model();
            // Fills the model up to its limit. Every insert must succeed.
            for (int i = 0; i < model.MaximumNumberOfPersons; i++)
                Assert.True(model.UpdatePerson(new Person { Id = model.GetNextId() }));

            Assert.False(model.IsProLicense);
            // A basic licence refuses one more new person.
            Assert.False(model.UpdatePerson(new Person { Id = model.GetNextId() }));
            // Id 1 already exists because a new Model's first id is 1, so this update is still
            // accepted at the cap.
            Assert.True(model.UpdatePerson(new Person { Id = 1, Name = "changed" }));
            Assert.Equal("changed", model.Persons[0].Name);
        }

        [Fact]
        public void ImportAddsOnlyNewMeasurements()
        {
            string file = Path.Combine(folder, "Anna.lm");
            var existing = new List<Measurement> { Reading("1234CD567", 0, 15) };
            // The export repeats the existing reading from minute 0 and adds a new one from minute
            // 20.
            var exported = new List<Measurement> { Reading("1234CD567", 0, 15), Reading("1234CD567", 20, 18) };
            TestSession.Instance.Persistence.SaveMeasurements(file, exported);

            var combined = MeasurementImporter.CombineImportWithExistingList(existing, file);

            Assert.Equal(2, combined.Count);
            // The existing instance is kept rather than its imported copy. The new reading is
            // appended after it.
            Assert.Same(existing[0], combined[0]);
            Assert.Equal(18f, combined[1].RightEyePressureMin.Value);
            // The existing list is not changed, because the combined list is a new one.
            Assert.Single(existing);
        }

        [Fact]
        public void EmrStartCreatesOrFindsThePatient()
        {
            var session = TestSession.Instance;
            // Without arguments no external system is started.
            session.StartExternalSystem(new string[0]);
            Assert.Null(session.ExternalSystem);

            // A personal id and a name create the patient, or find one already stored.
            session.StartExternalSystem(new[] { "T-1", "Anna Maria Virtanen" });
            var emr = (EMRSystem)session.ExternalSystem;
            Assert.False(emr.ForcePatientMatching);
            Assert.Same(Patient("T-1", "Anna Maria Virtanen"), emr.Patient);
            Assert.False(session.Model.ShowBorrowingTab);

            // Word order, letter case and extra spaces in the name still match the same patient.
            session.StartExternalSystem(new[] { "T-1", "virtanen anna  MARIA" });
            Assert.Same(Patient("T-1", "Anna Maria Virtanen"), ((EMRSystem)session.ExternalSystem).Patient);

            // A lone id is refused with the localization key as the message.
            var error = Assert.Throws<ApplicationException>(() => session.StartExternalSystem(new[] { "T-1" }));
            Assert.Equal("externalBadParameters", error.Message);
            // An empty personal id is refused as well.
            Assert.Throws<ApplicationException>(() => session.StartExternalSystem(new[] { "", "Anna" }));
        }

        [Fact]
        public void NameMismatchForcesMatchingThenOverwriteOrChangeId()
        {
            var session = TestSession.Instance;
            // Two patients are stored first, so the later calls hit known ids.
            session.StartExternalSystem(new[] { "T-2", "Anna Virtanen" });
            session.StartExternalSystem(new[] { "T-3", "Bob Smith" });

            // The id is known but the name differs, so matching is forced. No patient is chosen,
            // and InternalPatient holds the stored one.
            session.StartExternalSystem(new[] { "T-2", "Anna Korhonen" });
            var emr = (EMRSystem)session.ExternalSystem;
            Assert.True(emr.ForcePatientMatching);
            Assert.Null(emr.Patient);
            Assert.Equal("Anna Virtanen", emr.InternalPatient.Name);
            // Overwrite gives the stored patient the incoming name and ends forced matching.
            emr.ProcessPatientMatching(ExternalPatientActionType.Overwrite, null);
            Assert.Equal("Anna Korhonen", Patient("T-2", null).Name);
            Assert.False(emr.ForcePatientMatching);

            session.StartExternalSystem(new[] { "T-3", "Robert Smith" });
            emr = (EMRSystem)session.ExternalSystem;
            // ChangeId moves the stored patient to the new id. A new patient is then created under
            // the original id with the incoming name.
            emr.ProcessPatientMatching(ExternalPatientActionType.ChangeId, new PatientMatchingExtraData { NewPersonalIdForChangeId = "T-3-old" });
            Assert.Equal("Bob Smith", Patient("T-3-old", null).Name);
            Assert.Same(Patient("T-3", "Robert Smith"), emr.Patient);
            Assert.True(session.Model.IsPatientPersonalIdUsed("T-3-old"));
        }

        [Fact]
        public void DownloadedReadingsAreStoredOnThePatient()
        {
            var model = TestSession.Instance.Model;
            var readings = new List<TonometerMeasurement>
            {
                new TonometerMeasurement(model.GetNextId(), new DateTime(2024, 3, 1, 10, 0, 0), Eye.Right, 15, 1, DeviceType.JalmebexOne),
                new TonometerMeasurement(model.GetNextId(), new DateTime(2024, 3, 1, 10, 1, 0), Eye.Left, 17, 1, DeviceType.JalmebexOne)
            };
            var person = new Person { Id = model.GetNextId(), Name = "Anna", PersonalId = "T-4" };
            var manager = TestSession.Instance.TonometerManager;
            // Before anything is stored, the model holds no measurement for this reading.
            Assert.False(manager.HasModelMeasurement(readings[0], "1234CD567"));

            // The steps of DeviceMeasurementListHandler.CopyMeasurements.
            var measurements = TonometerMeasurementConverter.ConvertMeasurements(readings, new TimeSpan(0, 15, 0), model, model.IsProLicense);
            measurements.ForEach(m => m.DeviceInstance = "1234CD567");
            person.Measurements = measurements;
            Assert.True(model.UpdatePerson(person));

            var stored = Patient("T-4", "Anna").Measurements.Single();
            // On the basic licence, 15 becomes the band starting at 14, and 17 the band ending at
            // 18.
            Assert.Equal(14f, stored.RightEyePressureMin.Value);
            Assert.Equal(18f, stored.LeftEyePressureMax.Value);
            // Once stored, the reading is found, but only under the serial it was stored with.
            Assert.True(manager.HasModelMeasurement(readings[1], "1234CD567"));
            Assert.False(manager.HasModelMeasurement(readings[1], "1234CD999"));
        }
    }
}
