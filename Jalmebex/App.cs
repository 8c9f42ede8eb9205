/*
 * Starts the WPF application as a single instance. Main takes a named system mutex without
 * waiting, and only the process that gets it shows a splash screen for at least three seconds,
 * builds the App and runs it. A process that fails to get the mutex looks for a running process
 * with the same executable, brings its main window forward, and shows an error box only when none
 * is found. The static constructor configures log4net before any logging. Startup failures and
 * unhandled dispatcher exceptions both go to HandleUnexpectedError, which logs, shows a localized
 * message and shuts down.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.Util;
  

namespace Jalmebex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Minimum splash time in milliseconds; Main sleeps for whatever part of it loading did not
        /// use.
        /// </summary>
        private const int SplashScreenTimeout = 3000; // 3 seconds

        private static readonly log4net.ILog _log;

        /// <summary>
        /// Runs before any App member is used, so logging is configured before OnStartup writes its
        /// first entry.
        /// </summary>
        static App()
        {             
            log4net.Config.XmlConfigurator.Configure();
            _log = log4net.LogManager.GetLogger(typeof(App));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _log.Info("Application startup");
            _log.Info("Current version: " + LinkVersion.VersionFull);

            // Subscribed first, so exceptions thrown later on the UI dispatcher reach
            // HandleUnexpectedError instead of ending the process.
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            try
            {
                // If this throws, base.OnStartup is skipped, so Startup event handlers are not
                // raised, and the catch shuts the application down.
                Session.Instance.StartExternalSystem(e.Args);
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                HandleUnexpectedError("Unhandled application exception occured", ex);
            }
        }

        private void HandleUnexpectedError(string logmsg, Exception ex)
        {
            Localizer localizer = new Localizer();
            string errMsg;

            // ApplicationException messages are used as localizer keys; any other exception type
            // gets the generic unhandledApplicationError text.
            if (ex is ApplicationException)
            {                
                errMsg = localizer[ex.Message];
            }
            else
            {
                errMsg = localizer["unhandledApplicationError"];
            }

            // A null lookup means no translation was found, so the raw exception message is shown
            // instead.
            if (errMsg == null)
            {
                errMsg = "HandleUnexpectedError: " + ex.Message + "\n(Locale translation not found to this exception.)";
            }

            _log.Fatal(logmsg + "(" + errMsg + ")", ex);
            MessageBox.Show(errMsg, "", MessageBoxButton.OK, MessageBoxImage.Error);

            Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);            
            _log.Info("Application exit");
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleUnexpectedError("Unhandled dispatcher exception occured", e.Exception);
            // Marking the exception handled stops WPF from terminating; the Shutdown requested in
            // HandleUnexpectedError closes the app instead.
            e.Handled = true;
        }

        [STAThread]
        private static void Main()
        {
            Mutex mutex = null;

            try
            {
                // The fixed name makes every copy of the program open the same system mutex.
                mutex = new System.Threading.Mutex(false, "1417E5DC-470B-458E-B610-0FA589628202");

                // A zero timeout tests ownership without blocking: true for the first instance,
                // false while another process holds it.
                if (mutex.WaitOne(0, false))
                {
                    // Display Splash Screen
                    SplashWindow splashWindow = new SplashWindow();
                    DateTime splashStarted = DateTime.Now;
                    splashWindow.Show();

                    // Load App
                    App app = new App();
                    app.InitializeComponent();

                    // Example: if loading took 1200 ms, the thread sleeps another 1800 ms, so the
                    // splash stays up for 3000 ms in total.
                    double elapsed = (DateTime.Now - splashStarted).TotalMilliseconds;

                    if (elapsed < SplashScreenTimeout)
                    {
                        System.Threading.Thread.Sleep((int)(SplashScreenTimeout - elapsed));
                    }

                    splashWindow.Hide();

                    // Blocks until the application exits, so the mutex is held for the whole run.
                    app.Run();
                }
                else
                {
                    // Activate already running Jalmebex.exe (Single instance)
                    Process currentProcess = Process.GetCurrentProcess();
                    // Candidates are matched by process name, then by main module file name, and
                    // the current process is skipped by Id.
                    Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(currentProcess.ProcessName));
                    Process prior = null;
                    string fileName = Path.GetFileNameWithoutExtension(currentProcess.MainModule.FileName);
                    foreach (Process proc in processes)
                    {
                        string procFileName = Path.GetFileNameWithoutExtension(proc.MainModule.FileName);
                        if (procFileName == fileName)
                        {
                            if (proc.Id != currentProcess.Id)
                            {
                                var activator = new ActivateFirstInstance();

                                // Because the loop breaks here, only the first other matching
                                // process is activated.
                                if (activator.SetForegroundWindowOwn(currentProcess.MainWindowHandle, proc.MainWindowHandle))
                                {
                                    prior = proc;
                                }
                                break;
                            }
                        }                        
                    }

                    // prior stays null only when no other process with the same module name was
                    // found.
                    if (prior == null)
                    {
                        // Tell the user only if second instance could not find handle for first instance
                        string msg = "Ilink already running";
                        string header = "Error";
                        MessageBox.Show(msg, header, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.Close();
                    mutex = null;
                }
            }        
        }
    }
}
