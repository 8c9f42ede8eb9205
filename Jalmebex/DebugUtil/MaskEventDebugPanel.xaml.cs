/*
 * Debug panel that shows mask panels through one MaskEventControl, which the constructor creates
 * and adds as a logical child. The first button shows a plain MaskEventPanel. The second button
 * also passes two actions: one raises STATE_INITIALIZATION and the other is bound to the new
 * panel's EnableRestartButton.
 */
using System;
using Jalmebex.Event;
using System.Windows.Controls;
using System.Windows;

namespace Jalmebex.DebugUtil
{
    /// <summary>
    /// Interaction logic for MaskEventDebugPanel.xaml
    /// </summary>
    public partial class MaskEventDebugPanel : UserControl
    {
        private MaskEventControl maskControl;

        public MaskEventDebugPanel()
        {
            InitializeComponent();
            maskControl = new MaskEventControl();
            AddLogicalChild(maskControl);
        }

        private void OnMaskEventButtonClick(object sender, RoutedEventArgs e)
        {
            MaskEventPanel MaskPanel = new MaskEventPanel();
            maskControl.RaiseShowMaskEvent(MaskPanel);
        }

        private void OnMaskEventActionButtonClick(object sender, RoutedEventArgs e)
        {
            MaskEventPanel MaskPanel = new MaskEventPanel();

            Action button1Action = delegate()
            {
                StateEventControl eventControl = new StateEventControl();
                eventControl.RaiseStateEvent(StateCode.STATE_INITIALIZATION);
            };

            // A method group bound to this MaskPanel instance, so running the action acts on the
            // same panel the event shows.
            Action button2Action = MaskPanel.EnableRestartButton;

            maskControl.RaiseShowMaskEvent(MaskPanel, button1Action, button2Action);
        }
    }
}
