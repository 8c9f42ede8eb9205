/*
 * Enumerates device orientations; Undefined is zero, the default value.
 */
namespace Jalmebex.Domain
{
    public enum DeviceAttitude
    {
        Undefined = 0,
        Horizontal = 1,
        Vertical = 2,
        Lence = 3,
        Button = 4
    }
}
