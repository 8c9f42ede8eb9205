/*
 * Shows measurements in MeasurementListView, grouped by Year and then DateAndDeviceOrderer and
 * sorted by TimestampWithId. Init or InitPrintable wraps a List<Measurement> in a
 * MeasurementCollection that becomes the view's ItemsSource. Adding, removing and the pro filter
 * change the collection and then re-mark dates and refresh the button state. Three state codes
 * lead into one handler, which repositions edited rows and scrolls to them. Scrolling and focusing
 * wait until a throwaway canvas in DummyRefresher loads, and then run queued on the Dispatcher.
 * Most members read Measurements, so Init or InitPrintable must run first.
 */
using Jalmebex.Util;
using Jalmebex.DomainExt;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Domain;
using Kinet;
using ZenneLix;
using Jalmebex.Event;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Data;
using ScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility;

namespace Jalmebex.View
{
    using System.Collections.Generic;

    public partial class MeasurementList
    {
        /// <summary>
        /// Static, so one Localizer is shared by every MeasurementList; each list that runs Init
        /// subscribes to its PropertyChanged.
        /// </summary>
        static Localizer localizer = new Localizer();
        /// <summary>
        /// Held in an instance field, so the weakly referenced handler stays alive as long as this
        /// list does.
        /// </summary>
        private StateHandler<StateEventArgs> stateHandler;

        /// <summary>
        /// The control types at which FindInputChild stops. Types are matched exactly, so a
        /// subclass such as CheckBox, which derives from ToggleButton, is not a match.
        /// </summary>
        public static List<Type> InputTypes = new List<Type>
                                              {
                                                  typeof(TextBox),
                                                  typeof(ComboBox),
                                                  typeof(System.Windows.Controls.Primitives.ToggleButton)
                                              };

        public bool IsEmbedded { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        /// <summary>
        /// Exports every row imported today, whether or not it is selected, and returns an empty
        /// list when Measurements is null. Only the calendar date is compared: an import at 23:59
        /// yesterday is left out, and one at 00:01 today is kept.
        /// </summary>
        internal List<ExportMeasurementData> GetExportMeasurements()
        {

            List<ExportMeasurementData> output = new List<ExportMeasurementData>();

            if (Measurements != null)
            {
                foreach (MeasurementExt measurement in Measurements)
                {
                    //Elements from yesterday should not be copied to the clipboard.
                    if (measurement.Measurement.ImportDate.Date == DateTime.Today)
                    {
                        ExportMeasurementData measdata = new ExportMeasurementData();
                        measdata.MeasureDate = measurement.Timestamp;
                        measdata.Measurer = measurement.Measurer;
                        measdata.DeviceName = measurement.Device.ToString();
                        measdata.AttitudeLeft = measurement.LeftEyeDeviceAttitude;
                        measdata.AttitudeRight = measurement.RightEyeDeviceAttitude;
                        measdata.ConditionsLeft = measurement.LeftEyeDescription;
                        measdata.ConditionsRight = measurement.RightEyeDescription;
                        measdata.PressureLeft = measurement.LeftEyePressureText;
                        measdata.PressureRight = measurement.RightEyePressureText;
                        output.Add(measdata);
                    }
                }
            }


            return output;
        }

        //GUI data for printing
        internal List<ExportMeasurementData> GetExportMeasurements_GUI(bool p_printall)
        {

            List<ExportMeasurementData> output = new List<ExportMeasurementData>();

            if (Measurements != null)
            {
                foreach (MeasurementExt measurement in Measurements)
                {
                    // Both operands are plain bool reads, so the non-short-circuit | gives the
                    // same result as ||: all rows when p_printall is true, otherwise only the
                    // selected ones. The fields are copied exactly as in GetExportMeasurements.
                    if (p_printall | measurement.IsSelected)
                    {
                        ExportMeasurementData measdata = new ExportMeasurementData();
                        measdata.MeasureDate = measurement.Timestamp;
                        measdata.Measurer = measurement.Measurer;
                        measdata.DeviceName = measurement.Device.ToString();
                        measdata.AttitudeLeft = measurement.LeftEyeDeviceAttitude;
                        measdata.AttitudeRight = measurement.RightEyeDeviceAttitude;
                        measdata.ConditionsLeft = measurement.LeftEyeDescription;
                        measdata.ConditionsRight = measurement.RightEyeDescription;
                        measdata.PressureLeft = measurement.LeftEyePressureText;
                        measdata.PressureRight = measurement.RightEyePressureText;
                        output.Add(measdata);
                    }
                }
            }


            return output;
        }

        /// <summary>
        /// Returns the live collection when one is set; otherwise it returns a new empty collection
        /// on each read.
        /// </summary>
        public ObservableCollection<MeasurementExt> AllPrintable { get { return Measurements == null ? new ObservableCollection<MeasurementExt>() : Measurements; } }
        /// <summary>
        /// Builds a new snapshot on each read, so selection changes made afterwards are not
        /// reflected in a copy already returned.
        /// </summary>
        public ObservableCollection<MeasurementExt> SelectedPrintable { get { return Measurements == null ? new ObservableCollection<MeasurementExt>() : new ObservableCollection<MeasurementExt>(Measurements.Where(m => m.IsSelected)); } }
        /// <summary>
        /// Looked up again from the current ItemsSource on every access, so after
        /// UpdateListViewItemSource it refers to the new collection's default view; it is null
        /// while ItemsSource is null.
        /// </summary>
        private ICollectionView View { get { return CollectionViewSource.GetDefaultView(MeasurementListView.ItemsSource); } }
        public MeasurementCollection Measurements { get; set; }
        /// <summary>
        /// Init and OnConfirmRemoveButtonClick raise LIST_OF_CHANGES through this control.
        /// </summary>
        public StateEventControl eventControl = new StateEventControl();

        public MeasurementList()
        {
            InitializeComponent();
            MeasurementListView.Owner = this;
            IsEmbedded = true;
            stateHandler = new StateHandler<StateEventArgs>(this);
            // All three state codes lead to the same handler.
            stateHandler.Add(StateCode.LIST_OF_CHANGES, OnMeasurementSelectionCountChanged);
            stateHandler.Add(StateCode.Change_to_viewmode, OnMeasurementSelectionCountChanged);
            stateHandler.Add(StateCode.MEASUREMENT_OPEN_IN_VIEW, OnMeasurementSelectionCountChanged);
            // The static event holds the handler weakly, so a list that is dropped, such as a
            // print copy, stops reacting to state events once it is collected.
            stateHandler.ListenWeakly();
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

        }
		
		/// <summary>
		/// Runs the parameterless constructor first, including its state subscription, and then
		/// overwrites the IsEmbedded value of true that it set.
		/// </summary>
		public MeasurementList(bool isEmbedded) : this()
        {
            IsEmbedded = isEmbedded;
        }

        public void RefreshList()
        {
            // Re-applies filter, sort and grouping; it needs Init or InitPrintable first, because
            // View is null without an ItemsSource.
            View.Refresh();
        }

        public void Init(List<Measurement> values)
        {
            MeasurementListView.ItemsSource = null;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Screen layout caps the list at 400 with automatic scrollbars, while InitPrintable
            // uses 800 with the scrollbar hidden.
            MeasurementListView.MaxHeight = 400;
            UpdateListViewItemSource(values);
            // Runs after the collection exists, because both UpdateButtons and ScrollToEnd read
            // Measurements.
            UpdateButtons();
            ScrollToEnd();
            eventControl.RaiseStateEvent(StateCode.LIST_OF_CHANGES);
            // The handler is removed first, so calling Init again keeps one handler on the shared
            // static localizer.
            localizer.PropertyChanged -= OnLocalizationPropertyChanged;
            localizer.PropertyChanged += OnLocalizationPropertyChanged;
        }

        //Presentation for print
        public void InitPrintable(List<Measurement> values)
        {
            // Unlike Init, this path updates no buttons, does not scroll, raises no state event
            // and does not subscribe to the localizer.
            MeasurementListView.ItemsSource = null;
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            MeasurementListView.MaxHeight = 800;
            UpdateListViewItemSource(values);
        }

        private void UpdateListViewItemSource(List<Measurement> values)
        {
            // Each call builds a new collection, which replaces the previous one along with any
            // edits made in memory; the list view is passed in as well.
            Measurements = new MeasurementCollection(values, MeasurementListView);
            MeasurementListView.ItemsSource = Measurements;

            View.GroupDescriptions.Clear();
            View.SortDescriptions.Clear();
            // Groups on two levels, Year and then DateAndDeviceOrderer; within them, rows run in
            // ascending TimestampWithId order.
            View.GroupDescriptions.Add(new PropertyGroupDescription("Year"));
            View.GroupDescriptions.Add(new PropertyGroupDescription("DateAndDeviceOrderer"));
            View.SortDescriptions.Add(new SortDescription("TimestampWithId", ListSortDirection.Ascending));
        }

        private void OnProCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (ProCheckBox.IsChecked == true)
            {
                // While the box is checked, rows whose Device is one of these six types are
                // hidden, and all other devices stay visible.
                var devices = new List<DeviceType> { DeviceType.COMPETE_NA, DeviceType.COMPETE, DeviceType.DI_600, DeviceType.LRK_01, DeviceType.LRK_02, DeviceType.TABLET_PC };
                View.Filter = m => { return m != null && !devices.Contains((m as MeasurementExt).Device); };
                ReMarkDates();
                // Passing true counts only selected rows whose Device is JalmebexPro.
                UpdateButtons(true);
            }
            else
            {
                // A null filter shows all rows again.
                View.Filter = null;
                ReMarkDates();
                UpdateButtons();
            }
        }

        /// <summary>
        /// Copies the check state into ProOnly and re-marks dates; any exception from these two
        /// calls is caught and discarded.
        /// </summary>
        private void ReMarkDates()
        {
            try
            {
                // IsChecked is nullable; null counts as unchecked.
                Measurements.ProOnly = ProCheckBox.IsChecked ?? false;
                Measurements.MarkDates();
            }
            catch
            {
            }
        }

        private void OnAddMeasurementButtonClick(object sender, RoutedEventArgs e)
        {
            // Replaces the remembered clicked control with Opt.make(null), the same value
            // FindVisualChild uses to report no match, so Focus on the new row does not reuse a
            // control from an earlier click.
            MeasurementListView.LatestMouseClickControl = Opt.make<Control>(null);
            var measurement = Measurements.CreateAndAddMeasurement();
            MeasurementListView.IsSelectionReady = true;
            MeasurementListView.PreviousSelectedItem = measurement;
            Measurements.ProOnly = ProCheckBox.IsChecked ?? false;
            Measurements.MarkDates();
            UpdateButtons();
            // Focus is requested for the new row even when MeasurementListView.FocusingAllowed is
            // false.
            ScrollToSelected(measurement, true);
        }

        /// <summary>
        /// If any row has DeviceChanged or NeedsSorting set, the handler clears those flags and
        /// edit mode on every such row, repositions those rows and scrolls to the first of them.
        /// Otherwise it scrolls to the first row in edit mode, if there is one.
        /// </summary>
        private void OnMeasurementSelectionCountChanged(StateEventArgs args)
        {
            // Called without the pro flag, so the count includes every selected row even while the
            // pro filter is checked.
            UpdateButtons();
            Measurements.ProOnly = ProCheckBox.IsChecked ?? false;
            Measurements.MarkDates();

            if (Measurements.Count(m => m.DeviceChanged || m.NeedsSorting) > 0)
            {
                bool needsRefresh = false;
                // Chosen before the loop below clears the flags, since no row would match
                // afterwards.
                var selectedMeasurement = Measurements.First(m => m.DeviceChanged || m.NeedsSorting);
                var unsortedMeasurements = new List<MeasurementExt>();
                Measurements.ToList().ForEach(m =>
                                              {
                                                  if (m.NeedsSorting || m.DeviceChanged)
                                                  {
                                                      m.IsInEditMode = false;
                                                      m.NeedsSorting = false;
                                                      m.DeviceChanged = false;
                                                      // Becomes true as soon as any flagged row's Date
                                                      // differs from its OldDate.
                                                      needsRefresh = needsRefresh || m.Date != m.OldDate;
                                                      unsortedMeasurements.Add(m);
                                                  }
                                              });
                // With fewer than half the rows flagged and no date moved, each flagged row is
                // removed and re-added one by one; otherwise the whole view is refreshed. With 10
                // rows, 4 flagged rows pass (4 < 5) and 5 do not; with 9 rows the limit is 9 / 2 =
                // 4, so 4 flagged rows already cause a refresh.
                if (unsortedMeasurements.Count() < Measurements.Count() / 2 && !needsRefresh)
                {
                    foreach (var item in unsortedMeasurements)
                    {
                        Measurements.Remove(item);
                        Measurements.Add(item);
                    }
                }
                else
                {
                    View.Refresh();
                }
                // Focuses the row only when the list view allows focusing; otherwise
                // ScrollToSelected just scrolls it into view.
                ScrollToSelected(selectedMeasurement, MeasurementListView.FocusingAllowed);
            }
            else
            {
                var measurementExt = Measurements.FirstOrDefault(m => m.IsInEditMode);
                if (measurementExt != null)
                {
                    ScrollToSelected(measurementExt, MeasurementListView.FocusingAllowed);
                }
            }
        }

        private void UpdateButtons()
        {
            UpdateButtons(false);
        }

        /// <summary>
        /// The remove count and button reflect the selection count, any pending confirm button is
        /// hidden, and adding is disabled while the pro filter is checked. IsChecked must not be
        /// null here, because .Value is read.
        /// </summary>
        private void UpdateButtons(bool proOnly)
        {
            int selectedCount = 0;

            if (proOnly)
            {
                selectedCount = Measurements.Count(m => m.IsSelected && m.Device == DeviceType.JalmebexPro);
            }
            else
            {
                selectedCount = Measurements.Count(m => m.IsSelected);
            }

            // selectedCount fills placeholder {0} of the localized format, so 3 selected rows put
            // 3 there.
            RemoveCount.Text = string.Format(localizer["removeCount"], selectedCount);
            RemoveMeasurementsButton.IsEnabled = selectedCount > 0;
            ConfirmRemoveButton.Visibility = Visibility.Hidden;
            AddMeasurementButton.IsEnabled = !(ProCheckBox.IsChecked.Value);
        }

        private void OnRemoveMeasurementsButtonClick(object sender, RoutedEventArgs e)
        {
            RemoveMeasurementsButton.IsEnabled = false;
            // Removal takes two clicks: the remove button is disabled, and UpdateButtons is passed
            // to StartCount. When it runs, UpdateButtons hides the confirm button again and
            // re-enables removal if anything is still selected.
            ConfirmRemoveButton.StartCount(UpdateButtons);
        }

        private void OnConfirmRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // A deferred query: IsSelected is read only when RemoveMeasurements enumerates it.
            var measurementExts = Measurements.Where(m => m.IsSelected);
            Measurements.RemoveMeasurements(measurementExts);
            // Refreshed so the removed rows leave the sorted, grouped view before listeners get
            // LIST_OF_CHANGES.
            View.Refresh();
            eventControl.RaiseStateEvent(StateCode.LIST_OF_CHANGES);
        }

        public void ScrollToEnd()
        {
            // With no rows the index is -1, which still passes the bound check in ScrollToIndex.
            ScrollToIndex(Measurements.Count() - 1, MeasurementListView.FocusingAllowed);
        }

        /// <summary>
        /// Indexes above Count - 1 do nothing. Otherwise the row container is looked up by index
        /// after the refresher canvas loads. Unlike ScrollToSelected, nothing scrolls when
        /// allowFocus is false, so the call then has no visible effect.
        /// </summary>
        public void ScrollToIndex(int i, bool allowFocus)
        {
            if (Measurements.Count() - 1 >= i)
            {
                var refresher = CreateRefresher();
                refresher.Loaded += (s, e) =>
                                           {
                                               // Queued on the Dispatcher, so the lookup runs after
                                               // the Loaded handler has returned rather than inside
                                               // it.
                                               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                                                                                                      {
                                                                                                                                          // ContainerFromIndex gives null for a row that has
                                                                                                                                          // no generated container, and the row is then left
                                                                                                                                          // alone.
                                                                                                                                          var item = MeasurementListView.ItemContainerGenerator
                                                                                                                                                    .ContainerFromIndex(i) as ListViewItem;
                                                                                                                                          if (item != null)
                                                                                                                                          {
                                                                                                                                              if (allowFocus)
                                                                                                                                              {
                                                                                                                                                  Focus(item);
                                                                                                                                              }
                                                                                                                                          }
                                                                                                                                      }));
                                           };
            }
        }

        /// <summary>
        /// Maps each row to its index in MeasurementListView.Items, the filtered and sorted order,
        /// takes those containers, and keeps the first whose Content is measurement. Rows hidden by
        /// the filter map to -1 and produce no container. The row is focused if allowed, and
        /// otherwise only scrolled into view.
        /// </summary>
        public void ScrollToSelected(MeasurementExt measurement, bool allowFocus)
        {

            var refresher = CreateRefresher();

            refresher.Loaded += (s, e) =>
                                          {
                                              this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                          new Action(() =>
                                                                                         {
                                                                                             ListViewItem item = Measurements.Select(m => MeasurementListView.Items.IndexOf(m)).
                                                                                                                              Select(i => MeasurementListView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem).
                                                                                                                              FirstOrDefault(x => x != null && x.Content == measurement);
                                                                                             if (item != null)
                                                                                             {
                                                                                                 if (allowFocus)
                                                                                                 {
                                                                                                     Focus(item);
                                                                                                 }
                                                                                                 else
                                                                                                 {
                                                                                                     MeasurementListView.ScrollIntoView(item.Content);
                                                                                                 }

                                                                                             }
                                                                                         }));
                                          };
        }

        private Canvas CreateRefresher()
        {
            // Only one refresher is kept at a time: earlier ones are removed, and the Loaded event
            // of the new canvas triggers the deferred work.
            DummyRefresher.Children.Clear();
            var refresher = new Canvas();
            DummyRefresher.Children.Add(refresher);
            return refresher;
        }

        /// <summary>
        /// If a control was remembered from the last mouse click, the row is focused, a control
        /// with the same Name is found inside this row, and its first input descendant is
        /// activated. A ComboBox opens its drop-down, and any other input takes focus. Without a
        /// remembered control, the row's first input takes focus.
        /// </summary>
        private void Focus(ListViewItem item)
        {
            Option<Control> control = MeasurementListView.LatestMouseClickControl;
            if (control.IsNotEmpty)
            {
                item.Focus();
                // Searches from the row itself, depth first, and takes the first Control whose
                // Name matches the remembered one.
                Option<Control> child = Wpf.FindVisualChild<Control>(item, MeasurementListView.LatestMouseClickControl.Value.Name);
                if (child.IsNotEmpty)
                {
                    // Only descendants of the matched control are examined, not the control
                    // itself.
                    var inputChild = FindInputChild(child.Value) as FrameworkElement;
                    if (inputChild != null)
                    {
                        if (inputChild is ComboBox)
                            ((ComboBox)inputChild).IsDropDownOpen = true;
                        else
                        {
                            inputChild.Focus();
                            if (inputChild is TextBox)
                                ((TextBox)inputChild).CaretIndex = ((TextBox)inputChild).Text.Length;
                        }
                    }
                }
            }
            else
            {
                item.Focus();
                var inputChild = FindInputChild(item) as FrameworkElement;
                if (inputChild != null)
                    inputChild.Focus();
            }
        }

        /// <summary>
        /// Depth-first search for the first descendant whose exact type is in InputTypes; parent
        /// itself is never tested. A null parent or no match gives null.
        /// </summary>
        public static DependencyObject FindInputChild(DependencyObject parent)
        {
            if (parent == null)
                return null;

            DependencyObject result = null;
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // A non-input child is searched into; the loop stops at the first input found
                // anywhere in that subtree.
                if (!InputTypes.Contains(child.GetType()))
                {
                    result = FindInputChild(child);
                    if (result != null)
                        break;
                }
                else
                {
                    result = child;
                    break;
                }
            }
            return result;
        }

        private void OnMeasurementListViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sc = e.OriginalSource as ScrollViewer;
            Type type = sc.Content.GetType();
        }

        private void OnLocalizationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Queues UpdateButtons on this control's Dispatcher, so the remove-count text is
            // rebuilt from the newly localized format on the UI thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                                                                  {
                                                                                                      UpdateButtons();
                                                                                                  }));
        }

    }
}
