using System;
using Kinet;

namespace Jalmebex.Event
{
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(StateCode code)
        {
            Code = code;
        }

        public StateCode Code { get; private set; }
        public StateReasonCode Reason { get; internal set; }
        public long? PersonId { get; internal set; }
        /// <summary>
        /// The view that raised the state, when it passed itself.
        /// </summary>
        public Option<object> Sender { get; internal set; }
        public bool NewPerson { get; internal set; }
        public string Filename { get; internal set; }
    }
}
