/*
 * Lends devices to persons. The view lists the session model's devices, filtered to JalmebexHome
 * and TA01i, next to a searchable, name-sorted list of persons. It reacts to shared state events
 * through a StateHandler that maps each state code to one of its methods. A loan is created once a
 * loan date, a return date, an unlent device and a person are all chosen. Selecting a lent device
 * selects its lender, and choosing another person moves the loan. Both lists are rebuilt with new
 * wrappers on each update, so selections are restored by serial number or person Id.
 */
using Jalmebex.DomainExt;
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.Util;
using Jalmebex.View.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalmebex.View
{
    public partial class LenderView : UserControl
    {
        /// <summary>
        /// Instance used only to raise state events; receiving goes through the static StateEvent
        /// below.
        /// </summary>
        private StateEventControl eventControl = new StateEventControl();
        private StateHandler<StateEventArgs> stateHandler;
        private Localizer localizer = new Localizer();

        public LenderView()
        {
            InitializeComponent();
            stateHandler = new StateHandler<StateEventArgs>(this);
            // The static event delivers events from every sender, this view included; each one is
            // dispatched by its code to the methods registered below.
            StateEventControl.StateEvent += (object s, StateEventArgs e) =>
            {
                stateHandler.Execute(e);
            };
            // Sorts persons by their item Text, which UpdatePersonList supplies as the person's
            // name.
            SearchListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Text", System.ComponentModel.ListSortDirection.Ascending));
            // Connecting and disconnecting both just rebuild the device list.
            stateHandler.Add(StateCode.TonometerConnected, OnTonometerConnectionStateChanged);
            stateHandler.Add(StateCode.TonometerDisconnected, OnTonometerConnectionStateChanged);
            stateHandler.Add(StateCode.NewPatientAdded, OnNewPatientAdded);
            stateHandler.Add(StateCode.PatientChanged, OnPatientChanged);
            stateHandler.Add(StateCode.PatientRemoved, OnPatientRemoved);
            // Runs before the filter is set, so the first-device fallback in UpdateDeviceList
            // picks only a JalmebexHome or TA01i device itself.
            Init();

            // Exclude devices that do not belong to lender
            DevicesListView.Items.Filter = p =>
            {
                return (p as DeviceDescriptionExt).DeviceType == Domain.DeviceType.JalmebexHome
                    || (p as DeviceDescriptionExt).DeviceType == Domain.DeviceType.TA01i;
            };
        }

        protected void Init()
        {
            UpdateDeviceList();
            UpdatePersonList();
        }

        private void UpdateDeviceList()
        {
            // The selection is captured before ItemsSource is replaced, because the new collection
            // holds none of the old objects.
            object selected = DevicesListView.SelectedItem;

            // Every rebuild wraps each model description in a new DeviceDescriptionExt, so the old
            // selection is matched by serial number rather than by reference.
            ObservableCollection<DeviceDescriptionExt> deviceDescriptions = new ObservableCollection<DeviceDescriptionExt>(Session.Instance.Model.DeviceDescriptions.Select(
                    d => new DeviceDescriptionExt(d)
            ));

            DevicesListView.ItemsSource = deviceDescriptions;

            if (selected != null)
            {
                // If the previous serial number is gone, FirstOrDefault gives null and nothing
                // stays selected.
                DevicesListView.SelectedItem = deviceDescriptions.FirstOrDefault(
                    d => d.SerialNumber == (selected as DeviceDescriptionExt).SerialNumber
                );
            }
            else if (deviceDescriptions.Count() > 0)
            {
                DevicesListView.SelectedItem = deviceDescriptions.FirstOrDefault(x => x.DeviceType == Domain.DeviceType.JalmebexHome || x.DeviceType == Domain.DeviceType.TA01i);
            }
        }

        private void UpdatePersonList()
        {
            object selected = SearchListBox.SelectedItem;

            // Each person is wrapped with a text function that returns the person's Name; this is
            // the Text the list sorts by.
            var persons = PersonExt.Persons.Select(s => new FilterListBoxItem<PersonExt>(s, (object p) => { return (p as PersonExt).Name; })).ToList();

            persons.ForEach(f =>
            {
                // The view handler raises PatientChanged and refreshes devices; the item's own
                // handler is attached as well.
                f.Companion.PropertyChanged += OnPersonPropertyChanged;
                f.Companion.PropertyChanged += f.OnPropertyChanged;
            });

            SearchListBox.ItemsSource = persons;

            // The new wrappers are matched by person Id.
            if (selected != null)
                SelectSearchListBoxItem((selected as FilterListBoxItem<PersonExt>).Companion.Id);
        }

        public void OnSearchTextChanged(object sender, TextChangedEventArgs args)
        {
            // Each change to the search box reapplies its text to the person list.
            SearchListBox.SetSearchText<PersonExt>(SearchTextBox.Text);
        }

        public void OnPersonPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Passing this view as sender lets OnPatientChanged skip the rebuild for its own
            // edits. The changed patient is the one that raised the change.
            eventControl.RaiseStateEvent(StateCode.PatientChanged, (sender as PersonExt).Id, this);
            UpdateDeviceList();
        }

        public void OnPatientChanged(StateEventArgs args)
        {
            // The list is rebuilt only for events with no sender or from another view. An edit
            // made here arrives with this view as sender and is skipped.
            if (args.Sender.IsEmpty || args.Sender.Value != this)
                UpdatePersonList();
        }

        public void OnCreateNewPerson(object sender, RoutedEventArgs args)
        {
            // The person is stored through the model before NewPatientAdded is raised, with this
            // view as sender so that OnNewPatientAdded focuses the name field here.
            PersonExt person = PersonExt.MakeNewPatientExt(1);
            Session.Instance.Model.UpdatePerson(person.Person);
            eventControl.RaiseStateEvent(StateCode.NewPatientAdded, person.Person.Id, this);
        }

        public void OnReturnLoan(object sender, RoutedEventArgs args)
        {
            DeviceDescriptionExt item = DevicesListView.SelectedItem as DeviceDescriptionExt;
            // The loan is removed in the model and the wrapper's Loan is cleared, so
            // TryCreatingLoan, which needs Loan to be null, can lend the device again.
            Session.Instance.Model.RemoveLoan(item.DeviceDescription.Loan);
            item.Loan = null;
            UpdateDeviceList();
        }

        public void OnNewPatientAdded(StateEventArgs args)
        {
            UpdatePersonList();
            SearchTextBox.Text = "";
            // The event must carry a PersonId; the new person is selected by that Id after the
            // rebuild and the search reset.
            SearchListBox.SelectedItem = (SearchListBox.ItemsSource as List<FilterListBoxItem<PersonExt>>).FirstOrDefault(i => i.Companion.Id == args.PersonId.Value);

            // Only the view that created the person moves focus to the name field and selects its
            // text for editing.
            if (args.Sender.Value == this)
            {
                PersonNameTextBox.Focus();
                PersonNameTextBox.SelectAll();
            }
        }

        public void OnPatientRemoved(StateEventArgs args)
        {
            UpdatePersonList();
        }

        public void OnTonometerConnectionStateChanged(StateEventArgs args)
        {
            UpdateDeviceList();
        }

        public void OnCalendarPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The chosen loan day becomes the earliest day the return calendar allows. SelectedDay
            // is a string parsed with the localizer's culture.
            if (sender == LoanDateCalendar && LoanDateCalendar.SelectedDay != null)
                ReturnDateCalendar.DisableBeforeDay = DateTime.Parse(LoanDateCalendar.SelectedDay, localizer.CultureInfo);

            // Any property change on either calendar tries to create a loan; the attempt succeeds
            // only when every condition in TryCreatingLoan holds.
            TryCreatingLoan();
        }

        private void OnGotFocusCorneaThickness(object sender, RoutedEventArgs args)
        {
            TextBox txt = (TextBox)sender;
            // A field showing "0" gets its text selected on focus, so typing replaces it.
            if (txt.Text == "0")
            {
                txt.SelectAll();
            }
        }

        private void OnPersonSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            DeviceDescriptionExt device = DevicesListView.SelectedItem as DeviceDescriptionExt;
            // The loan moves only if the selected device is already lent; the wrapper then takes
            // its Loan from the description again.
            if (device != null && SearchListBox.SelectedItem != null && device.Loan != null)
            {
                Session.Instance.Model.MoveLoan(device.DeviceDescription.Loan, (SearchListBox.SelectedItem as FilterListBoxItem<PersonExt>).Companion.Person);
                device.Loan = new LoanExt(device.DeviceDescription.Loan);
            }
        }

        private void OnDeviceSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            DeviceDescriptionExt device = DevicesListView.SelectedItem as DeviceDescriptionExt;
            if (device != null && device.Loan != null)
            {
                // Shows the device's lender; a device with no loan leaves the person selection as
                // it is.
                SelectSearchListBoxItem(device.Loan.Lender.Id);
            }
        }

        protected void TryCreatingLoan()
        {
            DeviceDescriptionExt device = DevicesListView.SelectedItem as DeviceDescriptionExt;
            // A loan needs both days, a selected device with no loan yet and a selected person; if
            // any is missing, nothing happens.
            if (LoanDateCalendar.SelectedDay != null && ReturnDateCalendar.SelectedDay != null && device != null && device.Loan == null && SearchListBox.SelectedItem != null)
            {
                FilterListBoxItem<PersonExt> lender = SearchListBox.SelectedItem as FilterListBoxItem<PersonExt>;
                DateTime date = DateTime.Parse(LoanDateCalendar.SelectedDay, localizer.CultureInfo);
                DateTime returnDate = DateTime.Parse(ReturnDateCalendar.SelectedDay, localizer.CultureInfo);
                Session.Instance.Model.LoanDevice(lender.Companion.Person, device.DeviceDescription, date, returnDate, "");
                // The lent tonometer's stored measurements are cleared when a new loan starts, if
                // it is the one connected.
                if (Session.Instance.Model.ConnectedDevice != null && Session.Instance.Model.ConnectedDevice.DeviceDescription.SerialNumber == device.DeviceDescription.SerialNumber)
                    Session.Instance.TonometerManager.Device.ClearMeasurements();
                // Rewrapping the description's Loan marks the device as lent, so later calendar
                // changes do not create a second loan for it.
                device.Loan = new LoanExt(device.DeviceDescription.Loan);
            }
        }

        protected void SelectSearchListBoxItem(long personId)
        {
            // Does nothing before the list is first filled; an Id not in the list clears the
            // selection.
            if (SearchListBox.ItemsSource != null)
                SearchListBox.SelectedItem = (SearchListBox.ItemsSource as List<FilterListBoxItem<PersonExt>>).FirstOrDefault(f => f.Companion.Id == personId);
        }
    }
}
