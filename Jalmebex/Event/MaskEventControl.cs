/*
 * Raises the bubbling routed events that ask an ancestor element to show a mask with some content
 * and callbacks, or to hide it. Both event identifiers are registered once, as static fields
 * shared by every instance.
 */
using System;
using System.Windows;

namespace Jalmebex.Event
{
    public class MaskEventControl : RoutedEventControl
    {
        public static readonly RoutedEvent ShowMaskEvent = RegisterBubbling(
            "ShowMaskEvent", typeof(JalmebexEventHandler<ShowMaskEventArgs>));

        public static readonly RoutedEvent HideMaskEvent = RegisterBubbling(
            "HideMaskEvent", typeof(JalmebexEventHandler<JalmebexEventArgs>));

        /// <summary>
        /// The actions array is handed to the event args as it is, so a call with no actions passes
        /// an empty array.
        /// </summary>
        public void RaiseShowMaskEvent(UIElement content, params System.Action[] actions)
        {
            var eventArgs = new ShowMaskEventArgs(content, actions);
            Raise(eventArgs, true);
        }

        public void RaiseHideMaskEvent()
        {
            var eventArgs = new JalmebexEventArgs(HideMaskEvent);
            Raise(eventArgs, true);
        }
    }
}
