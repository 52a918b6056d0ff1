/*
 * Creates a physical device model for a given device from the devices client library.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Interfaces {
    public interface IPhysicalDeviceModelFactory {
        PhysicalDeviceModel Create(IDevice device);
    }
}
