using System.Windows.Controls;

namespace Jalmebex.View
{
    /// <summary>
    /// Base of the panels shown over the main window through ShowMaskEventArgs
    /// (UpdateProgressPanel, DeviceUpdateProgressPanel).
    /// </summary>
    public class MaskPanel : UserControl
    {
    }
}
