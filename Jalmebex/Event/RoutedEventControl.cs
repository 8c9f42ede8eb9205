using System;
using System.Windows;

namespace Jalmebex.Event
{
    /// <summary>
    /// An element placed in a view's logical tree that raises routed events from there, so they
    /// bubble up to the window.
    /// </summary>
    public class RoutedEventControl : FrameworkElement
    {
        protected static RoutedEvent RegisterBubbling(string name, Type handlerType)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, handlerType, typeof(RoutedEventControl));
        }

        /// <summary>
        /// With onUiThread the event is raised on the element's own thread when called from
        /// another one.
        /// </summary>
        protected void Raise(RoutedEventArgs args, bool onUiThread)
        {
            if (onUiThread && !Dispatcher.CheckAccess())
                Dispatcher.Invoke(new Action(() => RaiseEvent(args)));
            else
                RaiseEvent(args);
        }
    }
}
