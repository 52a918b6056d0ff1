/*
 * Exposes the device lifecycle, device and member services, with initialize, sleep and wake calls
 * for the device layer.
 */
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IDeviceStartupService
    {
        IDeviceLifecycleController DeviceLifecycleController { get; }
        IDeviceService DeviceService { get; }
        IMemberService MemberService { get; }
        void Initialize();
        void Sleep();
        void Wake();
    }
}
