/*
 * WPF routed event arguments that add nothing to RoutedEventArgs.
 */
using System.Windows;

namespace Jalmebex.Event
{
    public class JalmebexEventArgs : RoutedEventArgs
    {
        public JalmebexEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }
}
