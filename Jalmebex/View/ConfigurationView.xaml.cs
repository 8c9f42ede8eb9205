/*
 * Hosts the settings panel's language picker and keeps the app's locale, number format and
 * borrowing-tab signal in step. The constructor seeds the localizer from the session's saved
 * locale, fills the combo box through Init, and subscribes to the shared state event so that a
 * tonometer connection refreshes the license bindings. A user's pick in the combo box sets the
 * localizer's locale. The localizer's PropertyChanged then posts LocaleChanged, which rebuilds the
 * list and reselects, and the localeChanged flag stops that reselection from setting the locale
 * again. Each selection also replaces the thread culture's decimal separator with the localized
 * one.
 */
using Jalmebex.Domain;
using ZenneLix;
using Kinet;
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Event;
using Jalmebex.DomainExt;
using System;
using Jalmebex.Util;
using System.Windows.Threading;
using System.Globalization;
using System.Threading;

namespace Jalmebex.View
{
    /// <summary>
    /// ConfigurationView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        private StateEventControl eventControl;
        private StateHandler<StateEventArgs> stateHandler;
        private Localizer localizer = new Localizer();
        /// <summary>
        /// Set only by LocaleChanged, so the selection change that its Init call causes counts as a
        /// refresh rather than a new user choice; the selection handler clears it again.
        /// </summary>
        private bool localeChanged;
        /// <summary>
        /// The first separator applied, during construction, raises no LanguageChanged; every later
        /// one does.
        /// </summary>
        private bool FirstDecDotSkip = true;

        public ConfigurationView()
        {
            InitializeComponent();
            this.eventControl = new StateEventControl();
            this.stateHandler = new StateHandler<StateEventArgs>(this);

            this.stateHandler.Add(StateCode.TonometerConnected, OnTonometerConnected);
            // StateEvent is reached through the type, so states raised by any StateEventControl
            // instance are passed to stateHandler here.
            StateEventControl.StateEvent += (s, e) => this.stateHandler.Execute(e);
            this.AddLogicalChild(this.eventControl);

            if (!string.IsNullOrEmpty(Session.Instance.Model.Locale))
            {
                localizer.Locale = Session.Instance.Model.Locale;
            }

            Init();
            localizer.PropertyChanged += delegate {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(LocaleChanged));
            };
            this.DataContext = new ModelExt();
            // Posted, so the main window that is still building this view hears it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateLenderViewStatus));
        }

        public void LocaleChanged()
        {
            localeChanged = true;
            Init();
        }

        public void Init()
        {
            // Clearing ItemsSource first makes the combo box rebuild from the new list.
            this.LanguagesComboBox.ItemsSource = null;
            this.LanguagesComboBox.ItemsSource = localizer.CreateLocaleNames();
            // Changing SelectedItem raises SelectionChanged, which runs the locale and separator
            // logic below.
            this.LanguagesComboBox.SelectedItem = localizer.GetDefaultLocale();
            // Writes the shown default back to the session so the stored locale matches the combo
            // box.
            Session.Instance.Model.Locale = localizer.GetDefaultLocale().Key;
        }


        public void OnLenderCheckBoxClick(object sender, RoutedEventArgs e)
        {
            UpdateLenderViewStatus();
        }

        private void OnLanguagesComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != LanguagesComboBox)
                return;

            var item = LanguagesComboBox.SelectedItem;

            if (item == null)
                return;

            if (!localeChanged)
            {
                // Items come from CreateLocaleNames as string pairs, and the pair's Key is what
                // the localizer takes as its locale.
                localizer.Locale = ((System.Collections.Generic.KeyValuePair<string, string>)(item)).Key;
            }
            localeChanged = false;

            #region Changing the decimal separator (ex: . to ,) for the selected language.
            // When there is no decimalDot entry, the culture is left unchanged and no event is
            // raised.
            var decimalDot = localizer["decimalDot"];

            if (decimalDot == null)
            {
                return;
            }
            else
            {
                // CurrentCulture can be read-only; a clone is writable, so the separator can be
                // set on it.
                var customCIProvider = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                customCIProvider.NumberFormat.NumberDecimalSeparator = decimalDot;
                Thread.CurrentThread.CurrentCulture = customCIProvider;
                Thread.CurrentThread.CurrentUICulture = customCIProvider;
                if (FirstDecDotSkip) FirstDecDotSkip = false;
                else
                {
                    // A new instance is enough because listeners subscribe to the static
                    // StateEvent.
                    StateEventControl eventController = new StateEventControl();
                    eventController.RaiseStateEvent(StateCode.LanguageChanged);
                }
            }
            #endregion
        }

        private void OnTonometerConnected(StateEventArgs args)
        {
            (this.DataContext as ModelExt).OnPropertyChanged("IsProLicense");
            (this.DataContext as ModelExt).OnPropertyChanged("ShowBorrowingTab");     
            // Re-sends the borrowing-tab state, since a connection can change ShowBorrowingTab.
            UpdateLenderViewStatus();
        }

        private void UpdateLenderViewStatus()
        {
            if (Session.Instance.Model.ShowBorrowingTab)
            {
                eventControl.RaiseStateEvent(StateCode.StartBorrowingTabShowing);
            }
            else
            {
                eventControl.RaiseStateEvent(StateCode.EndBorrowingTabShowing);
            }
        }
    }
}
