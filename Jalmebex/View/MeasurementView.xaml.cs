/*
 * Lets the user pick, create, edit and remove persons, shows the selected person's measurements,
 * and prints, imports or exports them. The combo box holds an ObservableCollection of PersonExt
 * wrappers, each with OnPersonPropertyChanged attached, and every selection change goes through
 * SelectPerson. SelectPerson binds the person to the edit fields, to the ReportHandler and to the
 * measurement list. State events arrive through the static StateEventControl.StateEvent and are
 * routed by code to handlers. The view also raises PatientChanged, NewPatientAdded, PatientRemoved
 * and copy events itself, so several handlers must ignore their own echoes. When an external
 * system is configured, person editing can be locked, and Init can be left for a later call.
 */
using Jalmebex.Domain;
using Jalmebex.DomainExt;
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Jalmebex.Print;
using Jalmebex.View.Controls;

namespace Jalmebex.View {
   /// <summary>
   /// Interaction logic for MeasurementView.xaml
   /// </summary>
   public partial class MeasurementView :UserControl {
      /// <summary>
      /// Static, so a single Localizer is shared by every instance of this view; its keyed strings
      /// feed dialog filters, print labels and exports.
      /// </summary>
      public static Localizer localizer = new Localizer();
      public Printer printer = new Printer();
      private StateEventControl eventControl = new StateEventControl();
      /// <summary>
      /// Maps each StateCode to the handler registered below; Execute is given every state event
      /// received.
      /// </summary>
      private StateHandler<StateEventArgs> stateHandler;
      /// <summary>
      /// Tied to MeasurementList; holds the current person, the PrintAll flag and the counts used
      /// for printing and the print labels.
      /// </summary>
      public ReportHandler handler;

      /// <summary>
      /// Initialize component and register state handler for all required state events.
      /// </summary>
      public MeasurementView() {
         InitializeComponent();
         stateHandler = new StateHandler<StateEventArgs>(this);
         stateHandler.Add(StateCode.TONO_MEASUREMENTS_COPIED, OnTonometerMeasurementsCopied);
         stateHandler.Add(StateCode.TonometerConnected, OnTonometerConnected);
         stateHandler.Add(StateCode.NewPatientAdded, OnNewPatientAdded);
         stateHandler.Add(StateCode.PatientChanged, OnPatientChanged);
         stateHandler.Add(StateCode.MEASUREMENT_OPEN_IN_VIEW, e => UpdatePrintPanel());
         // The static event delivers events raised anywhere, including those this view raises
         // itself, so handlers must tolerate their own echoes.
         StateEventControl.StateEvent += (object s, StateEventArgs e) => { stateHandler.Execute(e); };
         // Queued through the Dispatcher so the print labels are rebuilt on the UI thread with the
         // newly localized format strings.
         localizer.PropertyChanged += (s, e) => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdatePrintPanel()));
         // Must exist before Init runs, because Init can reach SelectPerson, which assigns
         // handler.Person.
         handler = new ReportHandler(MeasurementList);
         // When the external system forces patient matching, the list is not filled here; Init is
         // internal so it can be run later.
         if(Session.Instance.ExternalSystem == null || !Session.Instance.ExternalSystem.ForcePatientMatching) {
            Init();
         }
      }

      internal void Init() {
         var persons = GetObservedPersons();
         PersonComboBox.ItemsSource = persons;
         // The sort applies to the combo box view only; persons.First() below picks the first item
         // of the underlying collection, which need not be the first one shown.
         PersonComboBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

         // With GUI patient selection disallowed, the person controls are locked while the CCT
         // fields and the measurement list stay usable.
         if (Session.Instance.ExternalSystem != null && !Session.Instance.ExternalSystem.AllowGUIPatientSelection) {
            CreatePersonButton.IsEnabled = false;
            RemovePersonButton.IsEnabled = false;
            PersonSearchBox.IsEnabled = false;
            PersonSearchBox.Text = null;
            PersonComboBox.IsEnabled = false;
            PersonalIdTextBox.IsEnabled = false;
            NameTextBox.IsEnabled = false;
            RightTextBox.IsEnabled = true;
            LeftTextBox.IsEnabled = true;
            MeasurementList.IsEnabled = true;
            if(Session.Instance.ExternalSystem is EMRSystem) {
               EMRSystem emrSystem = (EMRSystem)Session.Instance.ExternalSystem;
               // If no wrapper holds the EMR patient, nothing is selected and the list stays
               // empty.
               IEnumerable<PersonExt> results = persons.Where(p => p.Person == emrSystem.Patient);
               PersonExt selectedPerson = results.FirstOrDefault();
               if(selectedPerson != null) {
                  PersonComboBox.SelectedItem = selectedPerson;
               }
            }
         } else if (persons.Count() > 0) {
            PersonComboBox.SelectedItem = persons.First();
            // For example, with a maximum of 10 and 10 items in the box, the create button is
            // disabled.
            CreatePersonButton.IsEnabled = PersonComboBox.Items.Count < Session.Instance.Model.MaximumNumberOfPersons;
         } else {
            // With no persons at all, the editable fields are disabled and the data context
            // cleared so no empty binding is edited; the list starts empty.
            SetPersonEditable(false);
            SelectPerson();
         }
         // Settings can only show the CCT controls; when the setting is false, they keep whatever
         // visibility the XAML gives them.
         SetCCTValuesVisible();
      }

      private void SetCCTValuesVisible() {
         bool cctValues = Properties.Settings.Default.CCTValues;
         if (cctValues) {
            CornealLabel.Visibility = System.Windows.Visibility.Visible;
            RightLabel.Visibility = System.Windows.Visibility.Visible;
            RightTextBox.Visibility = System.Windows.Visibility.Visible;
            LeftLabel.Visibility = System.Windows.Visibility.Visible;
            LeftTextBox.Visibility = System.Windows.Visibility.Visible;
            CctCheckBox.Visibility = System.Windows.Visibility.Visible;
         }
      }

      /// <summary>
      /// Re-evaluates the person limit when a tonometer connects, unless an external system
      /// disallows GUI selection.
      /// </summary>
      private void OnTonometerConnected(StateEventArgs args) {
         if (Session.Instance.ExternalSystem == null || Session.Instance.ExternalSystem.AllowGUIPatientSelection) {
            CreatePersonButton.IsEnabled = PersonComboBox.Items.Count < Session.Instance.Model.MaximumNumberOfPersons;
         }
      }

      /// <summary>
      /// Create an observed wrapper class for a new person. Create and add 
      /// a new person to model. Select the person visually for the user.
      /// </summary>
      private void OnNewPatientAdded(StateEventArgs args) {
         ObservableCollection<PersonExt> persons = GetPersonList();
         // OnNewPerson adds its person before raising NewPatientAdded, so the echo of that event
         // finds the id here and does nothing.
         if(persons.Count(p => p.Id == args.PersonId.Value) == 0) {
            PersonExt person = new PersonExt(Session.Instance.Model.Persons.FirstOrDefault(p => p.Id == args.PersonId.Value));
            person.PropertyChanged += OnPersonPropertyChanged;
            persons.Add(person);
            PersonComboBox.SelectedItem = person;
            CreatePersonButton.IsEnabled = PersonComboBox.Items.Count < Session.Instance.Model.MaximumNumberOfPersons;
            SetPersonEditable(true);
            ClearSearchFilter();
         }
      }

      /// <summary>
      /// A Name change refreshes the default view so that the sorted order and the shown text
      /// follow the edit.
      /// </summary>
      private void OnPersonPropertyChanged(object sender, PropertyChangedEventArgs args) {
         if (args.PropertyName == "Name") {
            // Force an update
            CollectionViewSource.GetDefaultView(PersonComboBox.ItemsSource).Refresh();
         }
         // Changes to PersonData or PersonDataUnderline only affect the display text; reacting to
         // them would rewrite the search box and raise PatientChanged while the user is typing a
         // filter.
         if(!args.PropertyName.Contains("PersonData")) {
            UpdateSearchBoxText();
            if(PersonComboBox.SelectedItem != null) {
               // Passes this view as sender so that OnPatientChanged skips the echo.
               eventControl.RaiseStateEvent(StateCode.PatientChanged, (PersonComboBox.SelectedItem as PersonExt).Id, this);
            }
         }
      }

      private void OnPatientChanged(StateEventArgs args) {
         // Events this view raised itself are skipped; the PersonExt already holds the edit, and
         // refreshing it would fire PropertyChanged again and raise another PatientChanged.
         if(args.Sender.IsEmpty || args.Sender.Value != this) {
            ObservableCollection<PersonExt> persons = GetPersonList();
            PersonExt personChanged = persons.FirstOrDefault(p => p.Id == args.PersonId.Value);
            // The handler is detached while the wrapper reloads from the model, so the reload does
            // not raise PatientChanged back out. The lookup expects the person to be in the list;
            // a missing id gives null here.
            personChanged.PropertyChanged -= OnPersonPropertyChanged;
            personChanged.RefreshFromModel();
            personChanged.PropertyChanged += OnPersonPropertyChanged;
            // Refreshed so that a changed name re-sorts the combo box.
            CollectionViewSource.GetDefaultView(PersonComboBox.ItemsSource).Refresh();
            UpdateSearchBoxText();
         }
      }

      /// <summary>
      /// Sets correct person after a duplicate was merged. If the current person was merged into
      /// the duplicate, the duplicate will be selected. 
      /// </summary>
      private void OnTonometerMeasurementsCopied(StateEventArgs args) {
         if(args.NewPerson) {
            // For a new person, the items source is replaced with PersonExt.Persons, and the
            // selection is then looked up there by id.
            PersonComboBox.ItemsSource = PersonExt.Persons;
            PersonComboBox.SelectedItem = GetPersonWithId(args.PersonId.Value);
            SelectPerson();
            MeasurementList.ScrollToEnd();
            SetPersonEditable(true);
         } else {
            // If the selected item does not change, SelectionChanged does not fire, so
            // SelectPerson is called explicitly to reload the merged list.
            object oldSelected = PersonComboBox.SelectedValue;
            PersonComboBox.SelectedItem = GetPersonWithId(args.PersonId.Value);
            if (oldSelected.Equals(args.PersonId.Value)) {
               SelectPerson(); // Duplicate = oldSelected, and it was merged in to the new person 
               MeasurementList.ScrollToEnd();
            } // else nothing, because the current person was merged in to the duplicate
         }
      
         UpdateSearchBoxText();
      }

      /// <summary>
      /// Update the visible list of measurements with the newly selected person. Also watches out for 
      /// search filters.
      /// </summary>
      private void OnPersonSelectionChanged(object sender, SelectionChangedEventArgs e) {
         SelectPerson();
      }

      /// <summary>
      /// Update the person displayed for the user, and initialize the measurement list with the person
      /// corresponding to person id.
      /// </summary>
      private void SelectPerson() {
         PersonExt person = PersonComboBox.SelectedItem as PersonExt;
         if (person != null) {
            ClearSearchFilter();
            // The CCT state is remembered and cleared so that the new list is loaded unadjusted;
            // it is restored only when the person's cornea data is valid.
            bool cctAdjust = (bool)CctCheckBox.IsChecked;
            CctCheckBox.IsChecked = false;
            // DataContext and handler.Person are reassigned only when the person actually changes.
            if (PersonData.DataContext != person) {
               PersonData.DataContext = person;
               handler.Person = person;
            }
            if (Session.Instance.ExternalSystem == null || Session.Instance.ExternalSystem.AllowGUIPatientSelection) {
               RemovePersonButton.IsEnabled = true;
            }
            // A null list is replaced by an empty one stored on the person, so the measurement
            // list and the person share the same list.
            if (person.Measurements == null) {
               person.Measurements = new List<Measurement>();
            }
            MeasurementList.Init(person.Measurements);

            if (cctAdjust && person.IsCorneaInformationValid) {
               CctCheckBox.IsChecked = cctAdjust;
               UpdateCctAdjustments();
            }
         } else {
            // With no selection, the measurement list is shown empty.
            MeasurementList.Init(new List<Measurement>());
         }
      }

      private void OnMouseUpPersonSearchTextbox(object sender, MouseButtonEventArgs args) {
         PersonSearchBox.SelectAll();
      }

      private void OnCctAdjustmentChanged(object sender, EventArgs e) {
         UpdateCctAdjustments();
      }

      private void OnCorneaThicknessChanged(object sender, TextChangedEventArgs args) {
         // Typing a thickness recalculates only while CCT adjustment is on.
         if ((bool)CctCheckBox.IsChecked) {
            UpdateCctAdjustments();
         }
      }

      /// <summary>
      /// Closing the dropdown with a person selected ends the search and restores that person's
      /// text in the search box.
      /// </summary>
      private void OnPersonComboBoxClosed(object sender, EventArgs args) {
         PersonExt person = PersonComboBox.SelectedItem as PersonExt;
         if(person != null) {
            ClearSearchFilter();
         }
      }

      private void UpdateCctAdjustments() {
         PersonExt person = PersonComboBox.SelectedItem as PersonExt;
         if (person != null) {
            // Applies or removes the adjustment for the selected person on every measurement in
            // the list, following the checkbox state.
            MeasurementList.Measurements.SetCctAdjustment((bool)CctCheckBox.IsChecked, person);
         }
      }

      /// <summary>
      /// Update the visible person.
      /// </summary>
      private void UpdateSearchBoxText() {
         if(PersonComboBox.SelectedItem != null) {
            PersonSearchBox.Text = (PersonComboBox.SelectedItem as PersonExt).PersonData;
         }
      }

      private void OnSearchTextChanged(object sender, KeyEventArgs args) {
         // The filter is a case-insensitive substring match on PersonData; for example, "ann"
         // keeps any person whose text contains "Ann".
         PersonComboBox.Items.Filter = p => (p as PersonExt).PersonData.ToLower().Contains(PersonSearchBox.Text.ToLower());
         foreach(PersonExt person in GetPersonList()) {
            // Each wrapper receives the search text; OnPersonPropertyChanged ignores these
            // PersonData changes.
            person.PersonDataUnderline = PersonSearchBox.Text;
         }
      }

      private void UpdatePrintPanel() {
         // The panel is enabled only when at least one measurement is printable; the labels fill
         // the localized format strings with the all and selected counts.
         PrintPanel.IsEnabled = MeasurementList.AllPrintable.Count() > 0;
         PrintAllRadioButton.Content = string.Format(localizer["printAllMeasurements"], handler.AllCount);
         PrintSelectedRadioButton.Content = string.Format(localizer["printSelectedMeasurements"], handler.SelectedCount);
      }
      
      private void OnExportMeasurementsButtonClick(object sender, RoutedEventArgs e) {
         PersonExt person = GetSelectedPerson();
         if (person != null) {
            SaveFileDialog dlg = new SaveFileDialog();
            // The default file name is the person's name with the .lm extension.
            dlg.FileName = person.Name + ".lm";
            dlg.DefaultExt = ".lm";
            dlg.Filter = localizer["measurementFile"] + "|*.lm";
            if ((bool)dlg.ShowDialog()) {
               // Writes the wrapped Person's measurement list, not the wrapper's list.
               Session.Instance.Persistence.SaveMeasurements(dlg.FileName, person.Person.Measurements);
            }
         }
      }

      private void OnImportMeasurementsButtonClick(object sender, RoutedEventArgs e) {
         OpenFileDialog dlg = new OpenFileDialog();
         dlg.DefaultExt = ".lm";
         dlg.Filter = localizer["measurementFile"] + "|*.lm";
         dlg.Multiselect = false;
         if ((bool)dlg.ShowDialog()) {
            PersonExt person = GetSelectedPerson();
            if (person != null) {
               // The file contents are merged into the existing list, and the merged list replaces
               // the person's measurements.
               person.Measurements = MeasurementImporter.CombineImportWithExistingList(person.Measurements, dlg.FileName);
               // This event also reaches OnTonometerMeasurementsCopied in this view through the
               // static StateEvent.
               new StateEventControl().RaiseStateEvent(StateCode.TONO_MEASUREMENTS_COPIED, person.Id, false);
            }
         }
      }

      private void OnPrintButtonClick(object sender, RoutedEventArgs e) {
         printer.PrintMeasurementReport(handler);
      }

      private void OnPrintAllRadioButtonClick(object sender, RoutedEventArgs e) {
         // PrintAll is read by the printer and by GetExportData_GUI to choose between all and
         // selected measurements.
         handler.PrintAll = true;
      }

      private void OnPrintSelectedRadioButtonClick(object sender, RoutedEventArgs e) {
         handler.PrintAll = false;
      }

      /// <summary>
      /// On user input signifying that a new person should be registered. 
      /// </summary>
      /// <param name="sender">Sender</param>
      /// <param name="e">Event arguments</param>
      private void OnNewPerson(object sender, RoutedEventArgs e) {
         SetPersonEditable(true);
         // The new person is stored in the model before it is added to the combo box, so handlers
         // of NewPatientAdded find it by id.
         PersonExt person = PersonExt.MakeNewPatientExt(1);
         person.PropertyChanged += OnPersonPropertyChanged;
         // Stored in the model first, so handlers of NewPatientAdded can find the person by id.
         Session.Instance.Model.UpdatePerson(person.Person);
         (PersonComboBox.ItemsSource as ObservableCollection<PersonExt>).Add(person);
         PersonComboBox.SelectedItem = person;
         CreatePersonButton.IsEnabled = PersonComboBox.Items.Count < Session.Instance.Model.MaximumNumberOfPersons;

         // Notifies handlers using the new person
         eventControl.RaiseStateEvent(StateCode.NewPatientAdded, person.Id);

         // Selecting the default name lets the user's first keystroke replace it.
         NameTextBox.SelectAll();
         NameTextBox.Focus();
      }

      /// <summary>
      /// Called when user requests to remove the current patient. Requires confirmation.
      /// </summary>
      private void OnRemovePerson(object sender, RoutedEventArgs e) {
         // The removal itself happens in OnConfirmRemovePerson once the confirmation button is
         // used.
         ConfirmPersonRemoveButton.StartCount(() => { });
      }

      /// <summary>
      /// Called after user confirms removal of the current patient. Handled directly here
      /// as no other handlers less the operation be inacessible.
      /// </summary>
      private void OnConfirmRemovePerson(object sender, RoutedEventArgs e) {
         ObservableCollection<PersonExt> persons = PersonComboBox.ItemsSource as ObservableCollection<PersonExt>;
         PersonExt currentPerson = GetSelectedPerson();
         // The wrapper leaves the list before the model is changed; the next person is then
         // selected, or editing is disabled when none remain.
         persons.Remove(currentPerson);

         if(persons.Count() > 0) {
            PersonComboBox.SelectedItem = persons.First();
         } else {
            RemovePersonButton.IsEnabled = false;
            SetPersonEditable(false);
         }
         CreatePersonButton.IsEnabled = PersonComboBox.Items.Count < Session.Instance.Model.MaximumNumberOfPersons;

         Session.Instance.Model.RemovePerson(currentPerson.Person);
         // Raised without a person id once the model no longer holds the person.
         eventControl.RaiseStateEvent(StateCode.PatientRemoved);
      }

      /// <summary>
      /// Toggles if person can be changed by user
      /// </summary>
      private void SetPersonEditable(bool editable) {
         PersonSearchBox.IsEnabled = editable;
         // The search text is always cleared; DataContext is cleared only when disabling, and
         // enabling relies on a later selection to set it again.
         PersonSearchBox.Text = null;
         PersonComboBox.IsEnabled = editable;
         PersonalIdTextBox.IsEnabled = editable;
         NameTextBox.IsEnabled = editable;
         RightTextBox.IsEnabled = editable;
         LeftTextBox.IsEnabled = editable;
         if (!editable) {
            PersonData.DataContext = null;
         }
      }

      private ObservableCollection<PersonExt> GetObservedPersons() {
         IEnumerable<PersonExt> persons = PersonExt.Persons;
         foreach(PersonExt person in persons) {
            // The handler is attached before the wrappers are copied, so edits to any listed
            // person notify this view.
            person.PropertyChanged += OnPersonPropertyChanged;
         }
         return new ObservableCollection<PersonExt>(persons);
      }

      public void OnMouseLeftButtonUpSelectNewPatientText(object sender, MouseEventArgs e) {
         if(sender is TextBox) {
            TextBox field = sender as TextBox;
            // Selects the whole text only while it still contains the localized new-patient
            // placeholder, so typing replaces it.
            if(field.Text.Contains(localizer["newPatient"])) {
               field.SelectAll();
            }
         }
      }

      private PersonExt GetSelectedPerson() {
         return PersonComboBox.SelectedItem as PersonExt;
      }
      
      /// <summary>
      /// Restores the selected person's text, clears every highlight string and removes the filter,
      /// undoing OnSearchTextChanged.
      /// </summary>
      private void ClearSearchFilter() {
         PersonExt person = GetSelectedPerson();
         if(person != null) {
            PersonSearchBox.Text = person.PersonData;
         }
         foreach(PersonExt p in GetPersonList()) {
            p.PersonDataUnderline = "";
         }
         PersonComboBox.Items.Filter = null;
      }

      private ObservableCollection<PersonExt> GetPersonList() {
         return PersonComboBox.ItemsSource as ObservableCollection<PersonExt>;
      }

      private PersonExt GetPersonWithId(long id) {
         if(PersonComboBox.ItemsSource != null) {
            ObservableCollection<PersonExt> persons = PersonComboBox.ItemsSource as ObservableCollection<PersonExt>;
            // Returns null when the id is not in the list; also null when no items source is set.
            return persons.FirstOrDefault(p => p.Id == id);
         } else {
            return null;
         }
      }
      
      /// <summary>
      /// Empty text counts as valid so a field can be cleared; otherwise the text must parse as a
      /// double in the current culture.
      /// </summary>
      private bool ValidateNumber(string numberString) {
         if(string.IsNullOrEmpty(numberString)) {
            return true;
         }
         double fNumber = 0;
         return(Double.TryParse(numberString, out fNumber));
      }


      private void RightTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
         // The check assumes the typed character is appended to the end; for example, "5" plus "a"
         // gives "5a", which fails, so the keystroke is rejected.
         e.Handled = !ValidateNumber(RightTextBox.Text + e.Text);
      }

      private void NameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
         string newText = NameTextBox.Text + e.Text;
         // Text plus the new input over 50 characters rejects the keystroke, so a 50-character
         // name blocks the 51st.
         if (newText.Length > 50) {
            // Protects from table overflow
            e.Handled = true;
         }
      }

      private void PersonalIdTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
         string newText = PersonalIdTextBox.Text + e.Text;
         // The same check as for the name, with a limit of 30 characters.
         if (newText.Length > 30) {
            // Protects from table overflow
            e.Handled = true;
         }
      }

      private void LeftTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
         e.Handled = !ValidateNumber(LeftTextBox.Text + e.Text);
      }

      public ExportData GetExportData() {
         ExportData exportData = new ExportData();
         double cct;
         // CCT values are exported only while adjustment is on; a value that does not parse leaves
         // that field at its default.
         if(CctCheckBox.IsChecked == true) {
            if(Double.TryParse(LeftTextBox.Text, out cct)) {
               exportData.CCTLeft = cct;
            }
            if(Double.TryParse(RightTextBox.Text, out cct)) {
               exportData.CCTRight = cct;
            }
         }

         // Uses GetExportMeasurements, which does not take handler.PrintAll.
         exportData.Measurements = MeasurementList.GetExportMeasurements();
         
         return exportData;
      }
      /// <summary>
      /// Builds an ExportData-object, to be exported to either PDF or CSV - formats.
      /// </summary>
      public ExportData GetExportData_GUI() {
         ExportData exportData = new ExportData();
         double cct;
         if(CctCheckBox.IsChecked == true) {
            if(Double.TryParse(LeftTextBox.Text, out cct)) {
               exportData.CCTLeft = cct;
            }
            if(Double.TryParse(RightTextBox.Text, out cct)) {
               exportData.CCTRight = cct;
            }
         }

         // Passes handler.PrintAll so the export matches the all or selected choice.
         exportData.Measurements = MeasurementList.GetExportMeasurements_GUI(handler.PrintAll);
         
         return exportData;
      }

      private void OnExportCSVButtonClick(object sender, RoutedEventArgs e) {
         ExportData_GUI("CSV");
      }
      private void OnExportPDFButtonClick(object sender, RoutedEventArgs e) {
         ExportData_GUI("PDF");
      }

      private void ExportData_GUI(string p_format) {
         // The data is built before the person check, so nothing is written when no person is
         // selected.
         ExportData exportData = GetExportData_GUI();
         IDataExportManager dataExportManager = new DataExportManager();
         PersonExt person = GetSelectedPerson();
         if(person == null) {
            return;
         }
         string extension = "";
         // Only "PDF" and "CSV" are handled; any other format returns without a dialog.
         if(p_format.Equals("PDF")) {
            extension = ".pdf";
         } else if(p_format.Equals("CSV")) {
            extension = ".csv";
         } else {
            return;
         }
         exportData.Name = person.Name;
         exportData.PersonalId = person.PersonalId;
         // The default folder is an export subfolder under the common application data folder.
         string saveDirectory = string.Format(@"{0}\{1}\{2}\export\",
             Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
             "Jalmebex", "Jalmebex LINK");
         string saveDirectoryAndFile = "";
         // The file name is the person's name, the current day as dd.MM.yyyy and the extension.
         string filename = string.Format("{0}_{1}{2}", person.Name, System.DateTime.Today.ToString("dd.MM.yyyy"), extension);
         // Cutting unwanted characters from name
         filename = Regex.Replace(filename, @"[\\/:*?""<>|]", string.Empty, RegexOptions.RightToLeft);
         try {
            saveDirectoryAndFile = Path.Combine(saveDirectory, filename);
         }
         catch {
            // If Path.Combine throws on the name, a localized generic name is used instead.
            filename = string.Format("{0}_{1}{2}", localizer["person_filename"], System.DateTime.Today.ToString("dd.MM.yyyy"), extension);
            saveDirectoryAndFile = Path.Combine(saveDirectory, filename);
         }
         
         SaveFileDialog saveFileDialog = new SaveFileDialog();
         saveFileDialog.InitialDirectory = saveDirectory;
         saveFileDialog.FileName = saveDirectoryAndFile;
         saveFileDialog.DefaultExt = extension;
         saveFileDialog.Filter = "*" + extension + "|*" + extension;
         if((bool)saveFileDialog.ShowDialog()) {
            // The default export folder is created only after the dialog is confirmed.
            if(!Directory.Exists(saveDirectory)) {
               Directory.CreateDirectory(saveDirectory);
            }
            switch(p_format) {
               case "PDF":
                  // PDF export gets the localizer accessor; CSV export additionally gets the
                  // culture used for formatting.
                  dataExportManager.ExportToPDF(exportData, saveFileDialog.FileName, localizer.Accessor);
                  break;
               case "CSV":
                  dataExportManager.ExportToCSV(exportData, saveFileDialog.FileName, localizer.CultureInfo, localizer.Accessor);
                  break;
               default:
                  return;
            }
         }
      }
   }
}
