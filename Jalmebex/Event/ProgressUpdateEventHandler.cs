/*
 * Declares the handler signature for progress updates, passing ProgressUpdateEventArgs with the
 * sender.
 */
namespace Jalmebex.Event
{
    public delegate void ProgressUpdateEventHandler<T>(object sender, ProgressUpdateEventArgs e);
}
