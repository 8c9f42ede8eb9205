/*
 * Code-behind for a resource dictionary; its constructor performs no setup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalmebex.View
{
    public partial class DeviceDataPanelEventHandlers : ResourceDictionary
    {
        public DeviceDataPanelEventHandlers()
        {
        }
    }
}
