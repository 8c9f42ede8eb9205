/*
 * Main application window. Construction selects the measurement tab, maps state codes to tab
 * switches and lender-tab visibility, adds the autosave timer, and hooks the shutdown save and the
 * mask overlay events. When the window loads and an external system forces patient matching, a
 * modal patient dialog comes first and may end the application. Tonometer setup follows, and TA01
 * setup mode reports a connected device straight away. On close, data is exported to the external
 * system if there is one. Once the window handle exists, the About system-menu item is added to
 * open the splash screen.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZenneLix;
using Jalmebex.Tonometer;
using Jalmebex.Event;
using Jalmebex.Util;
using System.Windows.Interop;
using System.Windows.Controls;
using Jalmebex.Domain;
using System.Resources;
using Jalmebex.View;
using System.Windows.Threading;
using DalvaTix;

namespace Jalmebex {
public partial class MainWindow : Window
{
    /// <summary>
    /// Routes each incoming state event to the handler registered for its code in
    /// InitEventHandling.
    /// </summary>
    private StateHandler<StateEventArgs> stateHandler;
    /// <summary>
    /// Raises MeasurementsUnselected from the mouse preview handler.
    /// </summary>
    private StateEventControl eventControl = new StateEventControl();

    private AboutMenuHelper aboutMenuHlp;

    public MainWindow() {
        InitializeComponent();
        InitialFocus();
        InitEventHandling();
        InitBuildSpecificFeatures();
        InitExternalSystemSpecificFeatures();

        this.Loaded += new System.Windows.RoutedEventHandler(MainWindow_Loaded);
        this.Closed += MainWindow_Closed;
    }

    private void InitExternalSystemSpecificFeatures()
    {
        // With no external system the configuration tab stays visible. It is hidden only when an
        // external system is present and disallows it.
        if (Session.Instance.ExternalSystem != null && !Session.Instance.ExternalSystem.AllowGUIConfigurationTab)
        {
            this.ConfigurationTab.Visibility = Visibility.Collapsed;
        }
    }

    private void InitBuildSpecificFeatures() {
    }

    private void InitEventHandling() {
        stateHandler = new StateHandler<StateEventArgs>(this);
        stateHandler.Add(StateCode.TonometerConnected, OnTonometerConnected);
        stateHandler.Add(StateCode.TonometerDisconnected, OnTonometerDisconnected);
        stateHandler.Add(StateCode.StartBorrowingTabShowing, OnShowLenderView);
        stateHandler.Add(StateCode.EndBorrowingTabShowing, OnHideLenderView);
        stateHandler.Add(StateCode.TonometerMeasurementsCopied, OnTonometerMeasurementsCopied);
        // Subscribes through the static StateEvent, so the handler does not depend on this
        // window's own eventControl instance.
        StateEventControl.StateEvent += (s, e) => stateHandler.Execute(e);

        this.AddLogicalChild(new AutoSaveTimer());

        // On dispatcher shutdown, the model is saved before the manager detaches from the device.
        this.Dispatcher.ShutdownStarted += (s, e) => OnDispatcherShutdownStarted();
        this.AddHandler(MaskEventControl.ShowMaskEvent, new JalmebexEventHandler<ShowMaskEventArgs>(OnShowMaskEvent));
        this.AddHandler(MaskEventControl.HideMaskEvent, new JalmebexEventHandler<JalmebexEventArgs>(OnHideMaskEvent));
    }

    private void InitialFocus() {
        // Focus on measurement view
        TabViews.SelectedIndex = (int)ViewIndex.MeasurementView;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e) {

        if (Session.Instance.ExternalSystem != null && Session.Instance.ExternalSystem.ForcePatientMatching)
        {
            ExternalPatientSelection wnd = new ExternalPatientSelection();
            // Brings the modal patient dialog back to the front whenever the main window is
            // activated, so it is not hidden behind it, until the dialog is closed.
            EventHandler activateDialog = (s, o) => wnd.Activate();
            this.Activated += activateDialog;
            wnd.ShowDialog();
            this.Activated -= activateDialog;

            // Both Quit and None shut the application down, and the return skips the tonometer
            // setup below.
            if (wnd.SelectedAction == ExternalPatientActionType.Quit || wnd.SelectedAction == ExternalPatientActionType.None)
            {
                Application.Current.Shutdown();
                return;
            }
            else
            {
                Session.Instance.ExternalSystem.ProcessPatientMatching(wnd.SelectedAction, wnd.ProvidedExtraData);
                MeasurementView.Init();
            }
        }

        Session.Instance.TonometerManager.Init();

        // In TA01 setup mode the manager is told a device is connected right after Init, without
        // any real connection event. Otherwise TA01 mode is cleared.
        if (Session.Instance.Model.IsTA01SetupMode)
        {
            Session.Instance.Model.IsTA01Mode = true;
            Session.Instance.TonometerManager.OnDeviceConnected();
        }
        else
        {
            Session.Instance.Model.IsTA01Mode = false;
        }
    }

    private void MainWindow_Closed(object sender, EventArgs e)
    {
        // Export runs only with an external system. It receives the data together with the
        // measurement view's culture and localization accessor.
        if (Session.Instance.ExternalSystem != null)
        {
            ExportData();
        }
    }

    private void OnTonometerConnected(StateEventArgs args) {
        TabViews.SelectedIndex = (int)ViewIndex.DeviceView;
    }

    private void OnTonometerDisconnected(StateEventArgs args) {
        TabViews.SelectedIndex = (int)ViewIndex.MeasurementView;
    }

    private void OnShowLenderView(StateEventArgs args) {
        LenderTab.Visibility = Visibility.Visible;
    }

    private void OnHideLenderView(StateEventArgs args) {
        LenderTab.Visibility = Visibility.Collapsed;
    }

    private void OnTonometerMeasurementsCopied(StateEventArgs args) {
        TabViews.SelectedIndex = (int)ViewIndex.MeasurementView;
    }

    private void OnDispatcherShutdownStarted() {
        Session.Instance.Persistence.SaveModel(Session.Instance.Model);
        Session.Instance.TonometerManager.DetachFromDevice();
    }

    private void OnShowMaskEvent(object sender, ShowMaskEventArgs args)
    {
        // The overlay content goes into MaskGrid. Each supplied action is queued at Background
        // priority, below rendering, so it runs after the mask can be drawn.
        MaskGrid.Children.Add(args.Content);
        MaskGrid.Visibility = System.Windows.Visibility.Visible;
        foreach (Action action in args.Actions)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }
    }

    private void OnHideMaskEvent(object sender, JalmebexEventArgs args)
    {
        // Removes every child, so one hide clears all overlays shown so far.
        MaskGrid.Children.Clear();
        MaskGrid.Visibility = Visibility.Collapsed;
    }

    protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        // The preview handler sees clicks before child controls handle them. Any click inside the
        // window but outside the measurement list and the print panel clears the selection.
        if (!Wpf.FindChildByName<MeasurementList>(this, "MeasurementList").Value.IsMouseOver && !Wpf.FindChildByName<StackPanel>(this, "PrintPanel").Value.IsMouseOver && this.IsMouseOver)
        {
            eventControl.RaiseStateEvent(StateCode.MeasurementsUnselected);
        }

        // The base call runs in either case, so the event keeps its normal routing to child
        // controls.
        base.OnPreviewMouseDown(e);
    }

    private void ExportData()
    {
        ExportData exportData = MeasurementView.GetExportData();
        Session.Instance.CloseExternalSystem(exportData, MeasurementView.localizer.CultureInfo, MeasurementView.localizer.Accessor);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // Created here rather than in the constructor, because the helper needs the window's
        // HwndSource, which exists only from source initialization on.
        aboutMenuHlp = new AboutMenuHelper(this, () => ShowSplashScreen());
    }

    private void ShowSplashScreen()
    {
        SplashWindow wnd = new SplashWindow();
        // ShowDialog blocks until the splash window is closed.
        wnd.ShowDialog();
    }
}

}
