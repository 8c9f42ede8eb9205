namespace Jalmebex.Event
{
    /// <summary>
    /// Handler for Jalmebex events carrying typed arguments.
    /// </summary>
    public delegate void JalmebexEventHandler<T>(object sender, T e) where T : JalmebexEventArgs;
}
