/*
 * Handler signature for state events, typed to StateEventArgs or a subtype T.
 */
namespace Jalmebex.Event
{
    public delegate void StateEventHandler<T>(object sender, T e) where T : StateEventArgs;
}
