using ReactiveUI;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Extensions;

namespace ElneTia.Client.Desktop.Models
{
    /// <summary>
    /// The device help screen: the PowerBeam Pro trainers among the listed devices, and a scan of
    /// ANT only to look for one, until the normal scan is restored.
    /// </summary>
    public class DeviceHelpModel : ReactiveObject
    {
        private readonly IDeviceService _deviceService;

        public DeviceHelpModel(DevicesModel devicesModel, IDeviceService deviceService)
        {
            _deviceService = deviceService;
            PowerBeamProDevices = devicesModel.Devices.CreateDerivedCollection(d => d, d => d.Device?.DeviceInformation?.IsPowerBeamPro() == true);
        }

        public IReactiveDerivedList<DeviceModel> PowerBeamProDevices { get; }

        public void ScanForPowerBreamPro() => _deviceService.DiscoverAntDevices();

        public void RestoreScan() => _deviceService.DiscoverDevices();
    }
}
