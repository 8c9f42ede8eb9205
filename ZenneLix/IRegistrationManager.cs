/*
 * Declares device registration and a query that takes a DeviceDescription and returns one.
 */
using Jalmebex.Domain;


namespace ZenneLix
{
    public interface IRegistrationManager
    {
        void RegisterDevice(DeviceDescription deviceDescription);
        DeviceDescription QueryDeviceRegistration(DeviceDescription deviceDescription);
    }
}
