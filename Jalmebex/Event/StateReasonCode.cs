/*
 * Gives reason codes for state events, with General as zero.
 */
namespace Jalmebex.Event
{
    public enum StateReasonCode
    {
        General = 0,
        ConnectionFailure = 1,
        NonFailure = 2
    }
}
