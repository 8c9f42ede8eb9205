/*
 * Shows measurements read from a connected tonometer and reacts to tonometer, registration and
 * patient state events raised on the static StateEventControl.StateEvent. Each StateCode is routed
 * through stateHandler to a method here that toggles labels and buttons, counts loaded
 * measurements, or builds the collection that ParentListBox and every DeviceMeasurementListHandler
 * share. The user can add or remove lists, mark measurements deleted, copy them into the lists, or
 * clear them in two steps. InitMeasurements returns the panel to a single empty list; it runs at
 * construction, on connect and disconnect, and after a copy or clear.
 */
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.DomainExt;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Jalmebex.View.Controls;
using Jalmebex.Domain;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using Jalmebex.Util;


namespace Jalmebex.View
{
	/// <summary>
	/// Interaction logic for DeviceMeasurementPanel.xaml
	/// </summary>
	public partial class DeviceMeasurementPanel : UserControl
	{
		private StateEventControl eventControl = new StateEventControl();
		private StateHandler<StateEventArgs> stateHandler;
		private ObservableCollection<TonometerMeasurementExt> measurements;
		/// <summary>
		/// Order matters here: each handler's id is its position plus one, the first handler
		/// receives freshly loaded measurements, and removal always takes the last handler.
		/// </summary>
		private List<DeviceMeasurementListHandler> ListHandlers = new List<DeviceMeasurementListHandler>();
		/// <summary>
		/// Counts measurement-loaded events since the last connect, and is kept so that the label
		/// can be rewritten when the language changes.
		/// </summary>
		private int count;
		private Localizer localizer = new Localizer();

		public DeviceMeasurementPanel()
		{
			InitializeComponent();

			stateHandler = new StateHandler<StateEventArgs>(this);
			stateHandler.Add(StateCode.TonometerConnected, OnTonometerConnected);
			stateHandler.Add(StateCode.TonometerMeasurementLoaded, OnTonometerMeasurementLoaded);
			stateHandler.Add(StateCode.TonometerAllMeasurementsLoaded, OnAllTonometerMeasurementsLoaded);
			// The debug codes reuse the same methods as the normal load and all-loaded events.
			stateHandler.Add(StateCode.TonometerMeasurementsLoadedDebug, OnTonometerMeasurementLoaded);
			stateHandler.Add(StateCode.TonometerMeasurementsCopiedDebug, OnAllTonometerMeasurementsLoaded);
			stateHandler.Add(StateCode.TonometerDisconnected, OnTonometerDisconnected);

			stateHandler.Add(StateCode.TonometerRegistered, OnTonometerRegistered);
			stateHandler.Add(StateCode.TonometerNotRegistered, OnTonometerNotRegistered);
			stateHandler.Add(StateCode.RegistrationFailed, OnTonometerRegistrationFailed);
			stateHandler.Add(StateCode.RegistrationCheckFailed, OnTonometerRegistrationCheckFailed);
			stateHandler.Add(StateCode.TooManyMeasurementsInConnectedDevice, OnTooManyMeasurementsInDevice);
			stateHandler.Add(StateCode.TonometerMalfunctioned, OnTonometerMalfunctioned);

			stateHandler.Add(StateCode.NewPatientAdded, OnNewPatientAdded);
			stateHandler.Add(StateCode.PatientRemoved, OnPatientRemoved);

			// Because the event is static, every StateEvent raised anywhere is passed to this
			// panel's stateHandler.
			StateEventControl.StateEvent += delegate (object s, StateEventArgs e)
			{
				stateHandler.Execute(e);
			};

			InitMeasurements();

			localizer.PropertyChanged += delegate (object s, PropertyChangedEventArgs e)
			{
				// BeginInvoke queues the update on the panel's dispatcher, which redraws the count
				// with the new language's format string.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateNroMeasurements(count)));
			};
		}

		/// <summary>
		/// Resets the panel to one empty list. Handlers are cleared before the new list is added,
		/// so it gets id 1 again, and the remove button is hidden with the other lists.
		/// ParentListBox is rebound to a fresh empty collection.
		/// </summary>
		private void InitMeasurements()
		{
			ListHandlers.Clear();
			RemoveListButton.Visibility = Visibility.Hidden;
			measurements = TonometerMeasurementExt.EmptyMeasurements();
			ParentListBox.ItemsSource = measurements;
			MeasurementListHolder.Children.Clear();
			HeaderHolder.Children.Clear();
			AddDeviceMeasurementList();
			DisableButtons();
		}

		private DeviceMeasurementListHandler AddDeviceMeasurementList()
		{
			// Ids follow the list count. With two lists the new one gets id 3, and ids stay 1..n
			// because only the last list is ever removed.
			var listHandler = new DeviceMeasurementListHandler(ListHandlers.Count + 1);
			HeaderHolder.Children.Add(listHandler.Header);
			MeasurementListHolder.Children.Add(listHandler.List);
			ListHandlers.Add(listHandler);
			// With a single list the remove button stays hidden, so the first list cannot be
			// removed.
			if (ListHandlers.Count > 1)
			{
				RemoveListButton.Visibility = Visibility.Visible;
			}
			return listHandler;
		}

		private void UpdateNroMeasurements(int count)
		{
			// The localized text takes the count as its {0} argument. For example, a count of 5
			// fills in 5.
			NroMeasurementsLoadedLabel.Content = string.Format(localizer["xMeasurementsLoaded"], count);
		}

		private void OnTonometerConnected(StateEventArgs args)
		{
			DeviceMalfunction.Visibility = Visibility.Hidden;
			RegistrationFailedLabel.Visibility = Visibility.Hidden;
			RegistrationConnectionFailedLabel.Visibility = Visibility.Hidden;
			RegistrationCheckFailedLabel.Visibility = Visibility.Hidden;
			RegistrationAdditionalText.Visibility = Visibility.Hidden;
			// Resetting first clears any lists left over from a previous device before loading
			// starts and the count restarts at zero.
			InitMeasurements();
			LoadingMeasurementsPanel.Visibility = Visibility.Visible;
			count = 0;
			UpdateNroMeasurements(count);

			ConnectedDevice device = Session.Instance.Model.ConnectedDevice;
			if (device != null)
			{
				if (device.TimeUpdated)
				{
					DeviceTimeUpdated.Visibility = Visibility.Visible;
				}
				// For a dummy description the method returns before hiding NeedToRegisterLabel, so
				// that label keeps its current visibility.
				if (device.DeviceDescription.IsDummyDescription)
				{
					return;
				}
				NeedToRegisterLabel.Visibility = Visibility.Hidden;
			}
		}

		private void OnTonometerRegistered(StateEventArgs args)
		{
			NeedToRegisterLabel.Visibility = Visibility.Hidden;
			RegistrationFailedLabel.Visibility = Visibility.Hidden;
			RegistrationConnectionFailedLabel.Visibility = Visibility.Hidden;
			RegistrationCheckFailedLabel.Visibility = Visibility.Hidden;
			RegistrationAdditionalText.Visibility = Visibility.Hidden;
		}

		private void OnTonometerNotRegistered(StateEventArgs args)
		{
		}

		private void OnTonometerRegistrationFailed(StateEventArgs args)
		{
			// Only these three reasons change the labels; any other reason only hides the
			// check-failed label below. NonFailure hides every registration message.
			switch (args.Reason)
			{
				case StateReasonCode.General:
					RegistrationFailedLabel.Visibility = Visibility.Visible;
					RegistrationConnectionFailedLabel.Visibility = Visibility.Hidden;
					RegistrationAdditionalText.Visibility = Visibility.Visible;
					break;
				case StateReasonCode.ConnectionFailure:
					RegistrationFailedLabel.Visibility = Visibility.Hidden;
					RegistrationConnectionFailedLabel.Visibility = Visibility.Visible;
					RegistrationAdditionalText.Visibility = Visibility.Visible;
					break;
				case StateReasonCode.NonFailure:
					RegistrationFailedLabel.Visibility = Visibility.Hidden;
					RegistrationConnectionFailedLabel.Visibility = Visibility.Hidden;
					NeedToRegisterLabel.Visibility = Visibility.Hidden;
					RegistrationAdditionalText.Visibility = Visibility.Hidden;
					break;
			}
			RegistrationCheckFailedLabel.Visibility = Visibility.Hidden;
		}

		private void OnTonometerRegistrationCheckFailed(StateEventArgs args)
		{
			NeedToRegisterLabel.Visibility = Visibility.Hidden;
			RegistrationFailedLabel.Visibility = Visibility.Hidden;
			RegistrationConnectionFailedLabel.Visibility = Visibility.Hidden;
			RegistrationCheckFailedLabel.Visibility = Visibility.Visible;
			RegistrationAdditionalText.Visibility = Visibility.Visible;
		}

		private void OnTooManyMeasurementsInDevice(StateEventArgs args)
		{
			TooManyMeasurementsInDevice.Visibility = Visibility.Visible;
			// Clearing is enabled so that the user can empty the device.
			ClearMeasurementsButton.IsEnabled = true;
		}

		private void OnTonometerMalfunctioned(StateEventArgs args)
		{
			DeviceMalfunction.Visibility = Visibility.Visible;
		}

		private void OnTonometerMeasurementLoaded(StateEventArgs args)
		{
			count++;
			UpdateNroMeasurements(count);
		}

		private void OnAllTonometerMeasurementsLoaded(StateEventArgs args)
		{
			TooManyMeasurementsInDevice.Visibility = Visibility.Hidden;
			LoadingMeasurementsPanel.Visibility = Visibility.Hidden;
			List<TonometerMeasurement> deviceMeasurements = Session.Instance.Model.ConnectedDevice.Measurements;
			// A null or empty list leaves the panel with its empty list and the buttons still
			// disabled.
			if (deviceMeasurements != null && deviceMeasurements.Count > 0)
			{
				EnableButtons();
				measurements = TonometerMeasurementExt.CreateMeasurements(deviceMeasurements);
				ParentListBox.ItemsSource = null;
				ParentListBox.ItemsSource = measurements;
				// Only the first list is initialized with true. Lists added later by the user get
				// false.
				ListHandlers.First().Init(measurements, true);
			}
		}

		private void OnTonometerDisconnected(StateEventArgs args)
		{
			TooManyMeasurementsInDevice.Visibility = Visibility.Hidden;
			LoadingMeasurementsPanel.Visibility = Visibility.Hidden;
			DeviceTimeUpdated.Visibility = Visibility.Hidden;
			DeviceMalfunction.Visibility = Visibility.Hidden;
			NeedToRegisterLabel.Visibility = Visibility.Hidden;
			ClearMeasurementsButton.IsEnabled = false;
			InitMeasurements();
		}

		private void DisableButtons()
		{
			CopyMeasurementsButton.IsEnabled = false;
			AddListButton.IsEnabled = false;
			RemoveListButton.IsEnabled = false;
		}

		private void EnableButtons()
		{
			CopyMeasurementsButton.IsEnabled = true;
			ClearMeasurementsButton.IsEnabled = true;
			ConfirmClearButton.IsEnabled = true;
			// Adding and removing lists is allowed only when there is no external system, or when
			// it permits choosing patients in the GUI.
			if (Session.Instance.ExternalSystem == null || Session.Instance.ExternalSystem.AllowGUIPatientSelection)
			{
				AddListButton.IsEnabled = true;
				RemoveListButton.IsEnabled = true;
			}
		}

		private void OnCopyMeasurementsButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			ConnectedDevice device = Session.Instance.Model.ConnectedDevice;
			if (device.Measurements.Count > 0)
			{
				// The newest MeasurementTime is stored before the model is saved, so the saved
				// model holds it.
				device.DeviceDescription.LastImportedMeasurement = Session.Instance.Model.ConnectedDevice.Measurements.Max(m => m.MeasurementTime);
			}
			Session.Instance.Persistence.SaveModel(Session.Instance.Model);
			ListHandlers.ForEach(delegate (DeviceMeasurementListHandler handler)
			{
				handler.CopyMeasurements();
			});
			// After every handler has copied, the manager's measurements are cleared and the panel
			// resets. The device itself is not cleared on this path.
			ClearMeasurements();
		}

		private void OnRemoveButtonMouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveButton button = (RemoveButton)sender;
			// The button's Tag holds the measurement Id as a boxed long. First throws if no
			// measurement has that Id.
			long id = (long)button.Tag;
			var item = measurements.First(m => m.Id == id);
			bool deleted = item.IsDeleted;
			item.IsDeleted = !deleted;
			button.IsDeleted(!deleted);

			// Copy stays possible only while at least one occupied measurement is not deleted. If
			// every occupied measurement is marked deleted, the button is disabled.
			CopyMeasurementsButton.IsEnabled = measurements.Where(m => m.IsOccupied && m.IsNotDeleted).Count() > 0;
		}

		private void OnClearMeasurementsButtonClick(object sender, RoutedEventArgs e)
		{
			ClearMeasurementsButton.IsEnabled = false;
			// The callback passed to StartCount re-enables the clear button. Until then, only the
			// confirm button can go on to clear.
			ConfirmClearButton.StartCount(delegate ()
			{
				ClearMeasurementsButton.IsEnabled = true;
			});
		}

		private void OnConfirmClearButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// The measurements are cleared on the device first, then the in-app copy is cleared
			// and the panel resets.
			Session.Instance.TonometerManager.Device.ClearMeasurements();
			ClearMeasurements();
		}

		private void ClearMeasurements()
		{
			Session.Instance.TonometerManager.ClearMeasurements();
			InitMeasurements();
		}

		private void OnRemoveListButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			var listHandler = ListHandlers.Last();
			long id = listHandler.Id;
			// Measurements held by the removed list are Reset. ToList copies the matches before
			// ForEach runs over them.
			measurements.Where(m => m.HolderHandlerId == id).ToList().ForEach(m => m.Reset());
			ListHandlers.Remove(listHandler);
			HeaderHolder.Children.Remove(listHandler.Header);
			MeasurementListHolder.Children.Remove(listHandler.List);
			if (ListHandlers.Count < 2)
			{
				RemoveListButton.Visibility = Visibility.Hidden;
			}
		}

		private void OnAddListButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			var listHandler = AddDeviceMeasurementList();
			listHandler.Init(measurements, false);
		}

		private void OnNewPatientAdded(StateEventArgs e)
		{
			// Every header is renumbered 1..n. Only the first list's header is given the newly
			// added patient.
			for (int i=0; i < ListHandlers.Count; i++)
			{
				ListHandlers[i].Header.InitPerson(i + 1);
				if (i == 0)
				{
					ListHandlers[i].Header.SetPerson(e.PersonId.Value);
				}
			}
		}

		private void OnPatientRemoved(StateEventArgs e)
		{
			for (int i = 0; i < ListHandlers.Count; i++)
			{
				// After a removal the headers are only renumbered, and no patient is set.
				ListHandlers[i].Header.InitPerson(i + 1);
			}
		}
	}

	/// <summary>
	/// Gives a fixed eye column width of 70 as a static property that other code can read.
	/// </summary>
	public class DeviceMeasurementStatics
	{
		public static int EyeColumnWidth => 70;
	}


}
