using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Jalmebex
{
    /// <summary>
    /// Product name and version. App shows it as the splash screen (Show/Hide) and MainWindow as
    /// the About dialog (ShowDialog).
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void OnWindowMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloseIfDialog();
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            CloseIfDialog();
        }

        /// <summary>
        /// A click or key press closes the About dialog. The splash screen is hidden by App, so it
        /// ignores input.
        /// </summary>
        private void CloseIfDialog()
        {
            if (IsVisible && ComponentDispatcher.IsThreadModal)
            {
                Close();
            }
        }
    }
}
