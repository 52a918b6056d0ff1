/*
 * Builds a Tacx device from a detected advertisement, passing along the scheduler and action
 * tracker given at construction.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    [Preserve(AllMembers = true)]
    public class TacxFactory : TacxDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly IActionTracker _actionTracker;

        public TacxFactory(IDeviceScheduler deviceScheduler, IActionTracker actionTracker)
        {
            _deviceScheduler = deviceScheduler;
            _actionTracker = actionTracker;
        }

        public AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, Client.DeviceService deviceService, IBluetoothAdapter hardwareAdapter)
        {
            // A missing advertised name falls back to a fixed display name, while the raw
            // advertised name, possibly null, is passed separately; the Neo behaviour flag comes
            // from the detector's inspection of the advertisement.
            return new Tacx(id, advertisingData.Name ?? "Tacx Smart Trainer", advertisingData.Name, deviceService, hardwareAdapter, _deviceScheduler, UsesTacxNeoSpecialBehavior(advertisingData), _actionTracker);
        }
    }
}
