/*
 * Socket command that sets a tilt device's target tilt one second later, on the shared event
 * looper scheduler, and only if the device is connected by then.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class SetTiltPercentage : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;
        private readonly IDeviceScheduler _deviceScheduler;

        public SetTiltPercentage(IUserFacingDeviceDiscovery deviceDiscoveryTracking, IDeviceScheduler deviceScheduler)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _deviceScheduler = deviceScheduler;
        }

        public string DeviceId { get; set; }

        public double TiltPercentage { get; set; }

        public void Execute(WebSocketSession session)
        {
            ITiltDevice device = _deviceDiscoveryTracking.GetDeviceOfType<ITiltDevice>(DeviceId, GetType().Name);

            if (device != null)
            {
                // TiltPercentage is read when the action runs, not when it is scheduled. If the
                // device is not Connected at that moment, for example still connecting, the value
                // is dropped and not retried. Returning Disposable.Empty means nothing needs
                // cleanup.
                _deviceScheduler.GetSharedEventLooperScheduler().Schedule(string.Empty, TimeSpan.FromSeconds(1), (_, _) =>
                {
                    if (device.State == DeviceState.Connected)
                    {
                        device.SetTargetTilt(TiltPercentage);
                    }
                    return Disposable.Empty;
                });
            }
        } 
    }
}
