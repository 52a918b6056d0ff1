/*
 * Gives device service handlers no-op connect and not-connected hooks, so subclasses override only
 * the ones they need.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public abstract class DeviceServiceStateHandler : Component, IDeviceServiceStateHandler
    {
        protected DeviceServiceStateHandler(IAccessor accessor) : base(accessor)
        {
        }

        public virtual void OnDeviceConnected(IDevice device) { }
        public virtual void OnDeviceNotConnected(IDevice device) { }
    }
}
