/*
 * Runs pairing searches for PowerBeamPro devices. Pairing such a device, or an interruption
 * reported for one, switches the ANT network to Saris and restarts discovery. The device being
 * searched for is published. When that device connects or pairing is stopped, the code waits ten
 * seconds, then switches back to AntPlus, rediscovers and publishes null.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Extensions;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client
{
    /// <summary>
    /// Controls how devices are paired and searched for.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DeviceLifecycleController : IDeviceLifecycleController
    {
        #region Private Fields
        private readonly IDeviceService _deviceService;
        private readonly ISubject<IDeviceInformation> _stopParing = new Subject<IDeviceInformation>();
        /// <summary>
        /// A BehaviorSubject starting at null, so new subscribers immediately get the current
        /// search target; null means no search is running.
        /// </summary>
        private readonly ISubject<IDeviceInformation> _searchingForDevice = new BehaviorSubject<IDeviceInformation>(null);
        #endregion

        #region Constructor

        public DeviceLifecycleController(IDeviceService deviceService)
        {
            _deviceService = deviceService;

            // An interrupted PowerBeamPro restarts the same search used for pairing.
            _deviceService.DeviceInterrupted
                .Select(d => d.DeviceInformation)
                .Where(i => i.IsPowerBeamPro())
                .Subscribe(SearchForPowerBeamProDevice);
        }

        #endregion

        public IObservable<IDeviceInformation> SearchingForDevice => _searchingForDevice;

        public void StopParing(IDeviceInformation model)
        {
            _stopParing.OnNext(model);
        }

        public void PairDevice(IDeviceInformation deviceInformation)
        {
            if (deviceInformation.IsPowerBeamPro())
            {
                SearchForPowerBeamProDevice(deviceInformation);
            }
        }

        private void SearchForPowerBeamProDevice(IDeviceInformation deviceInformation)
        {
            // The search ends on the first connection or stop request whose Id matches. FirstAsync
            // completes after that first match, so each search restores normal discovery at most
            // once.
            _deviceService.DeviceConnected
                .Select(d => d.DeviceInformation)
                .Merge(_stopParing)
                .Where(d => d.Id == deviceInformation.Id)
                .FirstAsync()
                .Delay(TimeSpan.FromSeconds(10))
                .Subscribe(_ =>
                {
                    RestoreNormalDiscovery();
                });

            // Discovery is restarted after the network switch so that it runs on the Saris
            // network.
            _deviceService.SetAntNetwork(AntNetworkType.Saris);
            _deviceService.DiscoverDevices();
            _searchingForDevice.OnNext(deviceInformation);
        }

        private void RestoreNormalDiscovery()
        {
            _searchingForDevice.OnNext(null);
            _deviceService.SetAntNetwork(AntNetworkType.AntPlus);
            _deviceService.DiscoverDevices();
        }
    }
}
