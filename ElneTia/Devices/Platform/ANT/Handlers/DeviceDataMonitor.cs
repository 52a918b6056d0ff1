/*
 * Detects a connected device that has stopped sending data. Callers stamp each incoming update
 * through Updated. While the device is connected, a 15-second timer compares that stamp with the
 * current time and, once it is at least 15 seconds old, tracks a SilentDevice action carrying the
 * device's id, network and name as JSON. State changes start or stop the timer, and Dispose
 * releases both the timer and the subscription.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.TrackedActions;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class DeviceDataMonitor : IDisposable
    {
        private readonly IDevice _device;
        private readonly IActionTracker _actionTracker;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Null until the first update after connecting, so a device that never sends data is never
        /// reported silent; cleared whenever the timer stops.
        /// </summary>
        private DateTime? _lastUpdatedTime;
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();

        public DeviceDataMonitor(IDevice device, IActionTracker actionTracker)
        {
            _device = device;
            _actionTracker = actionTracker;

            if (device.State == DeviceState.Connected)
            {
                _timer = new System.Threading.Timer(CheckIfDeviceActive, null, TimeSpan.FromSeconds(15),
                    TimeSpan.FromSeconds(15));
            }
            
            _device.DeviceStateChanged.Subscribe(s =>
            {
                // Any other event falls to the else branch and stops monitoring, including a
                // repeat Connected event while a timer exists.
                if (s.State == DeviceState.Connected && _timer == null)
                {
                    _timer = new System.Threading.Timer(CheckIfDeviceActive, null, TimeSpan.FromSeconds(15),
                        TimeSpan.FromSeconds(15));
                }
                else
                {
                    _timer?.Dispose();
                    _timer = null;
                    _lastUpdatedTime = null;
                }
            }).RegisterWith(_lifetimeManager);
        }
        
        public void Updated<TDevice, TValue>(IDeviceUpdate<TDevice, TValue> _) where TDevice : IDevice
        {
            _lastUpdatedTime = DateTime.UtcNow;
        }

        private void CheckIfDeviceActive(object _)
        {
            if (_device?.State == DeviceState.Connected && _lastUpdatedTime.HasValue)
            {
                var diff = DateTime.UtcNow;
                diff = diff.AddSeconds(-15);
                // Example: a last update at t=100 s and a tick at t=118 s give 103 ≥ 100, so the
                // device is reported. The stamp is not reset, so reports repeat on every tick
                // until data arrives.
                if (diff >= _lastUpdatedTime)
                {
                    _actionTracker?.Track(new SilentDevice(GetDeviceInfo()));
                }
            }
        }

        private string GetDeviceInfo()
        {
            return JsonConvert.SerializeObject(new { Id = _device?.Id, Network = _device?.Network, Name = _device?.Name });
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _lifetimeManager?.Dispose();
        }
    }
}
