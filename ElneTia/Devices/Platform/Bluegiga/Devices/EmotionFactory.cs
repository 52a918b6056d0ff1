/*
 * Builds Emotion devices for the Bluegiga adapter, taking its detection behaviour from
 * EmotionDetector. It hands each new device the scheduler received at construction.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Blue;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class EmotionFactory : EmotionDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public EmotionFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData,
            DeviceService deviceService,
            IBluegigaAdapter hardwareConnector)
        {
            // A fixed name replaces only a null advertised name, so an empty advertised name is
            // kept as it is.
            return new Emotion(id, advertisingData.Name ?? "E-Motion Rollers", deviceService, hardwareConnector,
                _deviceScheduler);
        }
    }
}
