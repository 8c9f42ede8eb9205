/*
 * Enumerates four views: device, lender, measurement and configuration.
 */
namespace Jalmebex
{
    public enum ViewIndex
    {
        DeviceView,
        LenderView,
        MeasurementView,
        ConfigurationView,
    }
}
