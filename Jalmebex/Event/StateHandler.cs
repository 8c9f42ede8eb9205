using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Jalmebex.Event
{
    /// <summary>
    /// Maps state codes to one view's handlers. Execute runs the handler of the raised code on the
    /// owner's UI thread, since states are also raised from device and worker threads.
    /// </summary>
    public class StateHandler<T> where T : StateEventArgs
    {
        private readonly DispatcherObject owner;
        private readonly Dictionary<StateCode, Action<T>> handlers = new Dictionary<StateCode, Action<T>>();

        public StateHandler(DispatcherObject owner)
        {
            this.owner = owner;
        }

        public void Add(StateCode code, Action<T> handler)
        {
            handlers[code] = handler;
        }

        public void Add<U>(StateCode code, Action<U> handler) where U : T
        {
            handlers[code] = args => handler((U)args);
        }

        public void Execute(T args)
        {
            Action<T> handler;
            if (!handlers.TryGetValue(args.Code, out handler))
                return;
            if (owner.CheckAccess())
                handler(args);
            else
                owner.Dispatcher.BeginInvoke(handler, args);
        }

        /// <summary>
        /// Hears StateEvent without being held by it, so a view that is dropped, such as a print
        /// copy or a list reset away, can be collected; its subscription then removes itself.
        /// </summary>
        public void ListenWeakly()
        {
            WeakReference<StateHandler<T>> weakHandler = new WeakReference<StateHandler<T>>(this);
            StateEventHandler<StateEventArgs> listener = null;
            listener = (s, e) =>
            {
                StateHandler<T> handler;
                if (weakHandler.TryGetTarget(out handler))
                    handler.Execute((T)e);
                else
                    StateEventControl.StateEvent -= listener;
            };
            StateEventControl.StateEvent += listener;
        }
    }
}
