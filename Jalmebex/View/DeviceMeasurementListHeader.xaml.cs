/*
 * Header of a reading list that lets the user choose the person the readings go to. The combo box
 * is filled at construction from the known persons, plus a new-patient entry while the model's
 * person limit leaves room. How the initial selection is made depends on the connected external
 * system. A weakly held listener handles PatientChanged state events by replacing the changed
 * person's entry while keeping the list sorted and the selection kept. Init enables the combo box
 * only when no external system is connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Jalmebex.DomainExt;
using ZenneLix;
using Jalmebex.Event;
using Jalmebex.Domain;
using Jalmebex.Util;
using System.Collections.ObjectModel;

namespace Jalmebex.View
{
    public partial class DeviceMeasurementListHeader
    {
        readonly StateEventControl eventControl = new StateEventControl();
        StateHandler<StateEventArgs> stateHandler;
        /// <summary>
        /// True only for list number 1, which tries to preselect the lender of a loaned device.
        /// </summary>
        readonly bool firstList;
        public DeviceMeasurementListHeader(int numberOfList)
        {
            // Set before InitPerson runs, because InitPerson reads it.
            this.firstList = numberOfList == 1;
            InitializeComponent();
            InitPerson(numberOfList);
            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add(StateCode.PatientChanged, OnPatientChanged);
            stateHandler.ListenWeakly();
        }

        void OnPersonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public void Init()
        {
            var notConnectedToEMR = Session.Instance.ExternalSystem == null;
            PersonComboBox.IsEnabled = notConnectedToEMR;
        }

        public void InitPerson(int numberOfList)
        {
            // When patient matching is forced, ItemsSource stays null. OnPatientChanged relies on
            // this to do nothing.
            if (Session.Instance.ExternalSystem != null && Session.Instance.ExternalSystem.ForcePatientMatching)
                return;
            var persons = PersonExt.Persons.ToList();
            // The list number counts against the limit. For example, with a limit of 10 and 8
            // persons, list 2 gives 8+2=10 and gets a new-patient entry, but list 3 does not.
            if (persons.Count + numberOfList <= Session.Instance.Model.MaximumNumberOfPersons)
            {
                persons.Add(PersonExt.MakeNewPatientExt(numberOfList));
            }
            persons.Sort();
            PersonComboBox.ItemsSource = new ObservableCollection<PersonExt>(persons);
            // When the external system forbids choosing in the GUI, only an EMR system's patient
            // can be preselected. Otherwise the selection stays empty.
            if (Session.Instance.ExternalSystem != null && !Session.Instance.ExternalSystem.AllowGUIPatientSelection)
            {
                if (Session.Instance.ExternalSystem is EMRSystem)
                {
                    var sys = (EMRSystem)Session.Instance.ExternalSystem;
                    var theOne = persons.Where(p => p.Person == sys.Patient);
                    var selection = theOne.FirstOrDefault();
                    if (selection != null)
                        PersonComboBox.SelectedItem = selection;
                }
            }
            else
            {
                if (persons.Count<PersonExt>() > 0)
                {
                    // The first list tries the lender first. If that leaves nothing selected, the
                    // fallback below applies.
                    if (firstList)
                        SelectLenderPatient();
                    if (PersonComboBox.SelectedValue == null)
                        PersonComboBox.SelectedValue = persons[Math.Min(1, persons.Count - 1)].Id;
                }
            }
        }

        public void OnPatientChanged(StateEventArgs args)
        {
            // The selection is captured before the collection changes, because removing the
            // selected entry would lose it.
            var selection = PersonComboBox.SelectedItem as PersonExt;
            var persons = PersonComboBox.ItemsSource as ObservableCollection<PersonExt>;
            // With patient matching forced the combo box has no items to update.
            if (persons == null)
                return;
            var person = persons.FirstOrDefault(p => p.Id == args.PersonId.Value);
            // If the changed person was selected, the old entry is dropped and the rebuilt entry
            // is selected in its place.
            if (selection == person)
                selection = null;
            if (person != null)
            {
                persons.Remove(person);
                // The entry is rebuilt from the model's current person rather than updated in
                // place, and is then reinserted in sorted order.
                person = new PersonExt(Session.Instance.Model.Persons.FirstOrDefault(p => p.Id == args.PersonId.Value));
                if (selection == null)
                    selection = person;
            }
            else
                person = new PersonExt(Session.Instance.Model.Persons.FirstOrDefault(p => p.Id == args.PersonId.Value));
            SortingHelpers.InsertToCollectionOrdered(persons, person);
            if (selection != null)
                PersonComboBox.SelectedItem = selection;
        }

        public PersonExt GetPerson()
        {
            return PersonComboBox.SelectedItem as PersonExt;
        }

        public void SetPerson(long personId)
        {
            PersonComboBox.SelectedValue = personId;
        }

        private void SelectLenderPatient()
        {
            var device = Session.Instance.Model.ConnectedDevice;
            // The lender is selected only when a device is connected and its description records a
            // loan.
            if (device != null &&
                device.DeviceDescription != null &&
                device.DeviceDescription.Loan != null)
                SetPerson(device.DeviceDescription.Loan.Lender.Id);
        }
    }
}
