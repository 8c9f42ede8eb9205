/*
 * Debug panel whose OK button raises a hide-mask event through its own MaskEventControl, and whose
 * restart button relaunches the application once EnableRestartButton has turned the button on.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Util;
using Jalmebex.View;
using Jalmebex.Event;


namespace Jalmebex.DebugUtil
{
    public partial class MaskEventPanel : UserControl
    {
        private MaskEventControl maskControl;

        public MaskEventPanel()
        {
            InitializeComponent();
            maskControl = new MaskEventControl();
            // Registering the control as a logical child ties it into this panel's logical tree.
            AddLogicalChild(maskControl);
        }

        public void EnableRestartButton()
        {
            RestartButton.IsEnabled = true;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            maskControl.RaiseHideMaskEvent();
        }
        
        private void OnRestartButtonClick(object sender, RoutedEventArgs e)
        {
            // The Windows Forms restart starts a new instance of the program, and the WPF shutdown
            // after it ends this one.
            System.Windows.Forms.Application.Restart();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
