/*
 * Names an eye; members are implicitly numbered, so Left is zero.
 */
namespace Jalmebex.Domain
{
    public enum Eye
    {
        Left,
        Right,
        Undefined
    }
}
