/*
 * Devices module that overrides device-controller registration so IDeviceController resolves to
 * one StubDeviceController instance per kernel.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Ninject;

namespace ElneTia.Embedded.Windows
{
    public class EmbeddedElneTiaDevicesModule:ElneTiaDevicesModule
    {
        protected override void RegisterDeviceController()
        {
            this.Kernel.Bind<IDeviceController>().To<StubDeviceController>().InSingletonScope();
        }
    }
}
