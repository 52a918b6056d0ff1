/*
 * Android ANT connection with an availability stream, start and stop discovery, streams of
 * discovered and lost devices, device registration, and calls to pause and resume lost-device
 * detection.
 */
using System;
using ElneTia.Devices.Platform.AndroidAnt;

namespace ElneTia.Devices.HAL.AndroidAnt
{
    public interface IAndroidAntHardwareConnector
    {
        void Initialize();
        IObservable<bool> IsAvailable { get; }

        void StartDiscovery();
        void StopDiscovery();
        IObservable<DeviceInfo> DeviceLost { get; }
        IObservable<DeviceInfo> DeviceDiscovered { get; }
        void RegisterDevice(AbstractAntAndroidDevice device);
        void PauseLostDeviceDetection();
        void ResumeLostDeviceDetection();
    }
}
