using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.AndroidAnt;


namespace ElneTia.Devices.HAL.AndroidAnt
{
    /// <summary>
    /// Inert connector for platforms without ANT hardware. Every method is a no-op.
    /// </summary>
    public class NullAndroidAntHardwareConnector : IAndroidAntHardwareConnector
    {
        public void Initialize()
        {
        }

        /// <summary>
        ///     Indicates whether hardware connections are possible.
        ///     For example, on iPhones this is false because ANT BLE is not available on that platform.
        /// </summary>
        public IObservable<bool> IsAvailable => new BehaviorSubject<bool>(false);

        public void StartDiscovery()
        {
        }

        public void StopDiscovery()
        {
        }

        /// <summary>
        /// Each access returns a fresh subject that no code holds, so these streams never emit and
        /// never complete.
        /// </summary>
        public IObservable<DeviceInfo> DeviceLost => new Subject<DeviceInfo>();

        public IObservable<DeviceInfo> DeviceDiscovered => new Subject<DeviceInfo>();

        public void RegisterDevice(AbstractAntAndroidDevice device)
        {
        }

        public void MarkDeviceAsSeen(AbstractAntAndroidDevice device)
        {
        }

        public void PauseLostDeviceDetection()
        {
        }

        public void ResumeLostDeviceDetection()
        {
        }
    }
}
