/*
 * Passes a percentage from any raiser to the static ProgressUpdateEvent subscribers, unchecked, so
 * nothing keeps it within 0 to 100.
 */
using System;

namespace Jalmebex.Event
{
    public class ProgressUpdateEventArgs : EventArgs
    {
        public ProgressUpdateEventArgs(int percentage)
        {
            Percentage = percentage;
        }

        public int Percentage { get; private set; }
    }

    /// <summary>
    /// Raises progress to every ProgressUpdateEvent subscriber, on the raiser's thread.
    /// </summary>
    public class ProgressUpdateEventControl
    {
        public static event ProgressUpdateEventHandler<ProgressUpdateEventArgs> ProgressUpdateEvent;

        public void RaiseProgressUpdateEvent(int percentage)
        {
            // The local copy keeps an unsubscribe between the check and the call from invoking
            // null.
            var handler = ProgressUpdateEvent;
            if (handler != null)
                handler(this, new ProgressUpdateEventArgs(percentage));
        }
    }
}
