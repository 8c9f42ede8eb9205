/*
 * Checks the WinUSB component's SharedDevice property: a value set under a designer site is kept
 * with DeviceGuid still empty, and clearing it at run time must not throw.
 */
using System;
using System.ComponentModel;
using Xunit;
using UsbComponent = WinUSBDevice.WinUSBDevice;

namespace Jalmebex.Tests
{
    /// <summary>
    /// The WinUSB component's sharing rules, without a notification window.
    /// </summary>
    public class WinUSBDeviceTests
    {
        private class DesignerSite : ISite
        {
            public IComponent Component { get; set; }
            public IContainer Container { get { return null; } }
            /// <summary>
            /// Only DesignMode matters here; the container and services are null.
            /// </summary>
            public bool DesignMode { get { return true; } }
            public string Name { get; set; }
            public object GetService(Type serviceType) { return null; }
        }

        [Fact]
        public void SharedDeviceSetInTheDesignerIsKeptAndClearingItAtRunTimeDoesNotThrow()
        {
            var shared = new UsbComponent();
            var device = new UsbComponent { Site = new DesignerSite() };

            device.SharedDevice = shared;
            Assert.Same(shared, device.SharedDevice);
            Assert.Equal(Guid.Empty, device.DeviceGuid);

            // Removing the site puts the component into run-time mode.
            device.Site = null;
            // There is no assert: the test passes if this does not throw.
            device.SharedDevice = null;
        }
    }
}
