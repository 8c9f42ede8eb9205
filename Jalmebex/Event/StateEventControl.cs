/*
 * Every overload builds a StateEventArgs from a code plus the details it takes (reason, person id,
 * new-person flag, sender or file name) and passes it to the first RaiseStateEvent. That method
 * calls the static StateEvent subscribers synchronously. Fields an overload does not set keep the
 * StateEventArgs defaults.
 */
namespace Jalmebex.Event
{
    /// <summary>
    /// Raises program states to every StateEvent subscriber, on the raiser's thread.
    /// </summary>
    public class StateEventControl
    {
        public static event StateEventHandler<StateEventArgs> StateEvent;

        public void RaiseStateEvent(StateEventArgs args)
        {
            // Because the event is static, any instance reaches all subscribers; a handler that
            // throws stops the ones after it and the exception reaches the raiser.
            var handler = StateEvent;
            if (handler != null)
                handler(this, args);
        }

        public void RaiseStateEvent(StateCode code)
        {
            RaiseStateEvent(new StateEventArgs(code));
        }

        public void RaiseStateEvent(StateCode code, StateReasonCode reason)
        {
            RaiseStateEvent(new StateEventArgs(code) { Reason = reason });
        }

        public void RaiseStateEvent(StateCode code, long personId)
        {
            RaiseStateEvent(new StateEventArgs(code) { PersonId = personId });
        }

        public void RaiseStateEvent(StateCode code, long personId, bool newPerson)
        {
            RaiseStateEvent(new StateEventArgs(code) { PersonId = personId, NewPerson = newPerson });
        }

        public void RaiseStateEvent(StateCode code, long personId, object sender)
        {
            RaiseStateEvent(new StateEventArgs(code) { PersonId = personId, Sender = Kinet.Option<object>.Some(sender) });
        }

        public void RaiseStateEvent(StateCode code, string filename)
        {
            RaiseStateEvent(new StateEventArgs(code) { Filename = filename });
        }
    }
}
