/*
 * Turns device-layer observables into calls to a single DeviceMessage handler. SubscribeToDevices
 * reports combined ANT/BLE availability, announces discovered and lost devices, and for each newly
 * seen id builds a per-device LifetimeManager through BroadcastForDevice that forwards state,
 * readings, calibration and identity changes. Power readings from every device are also buffered
 * in a static dictionary under a lock, and a 10-second timer logs and clears them. All
 * subscriptions are registered with the returned LifetimeManager, along with a disposable that
 * disposes and clears the per-device managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Extensions;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Embedded.WebSocketDevice.Messages;

namespace ElneTia.Embedded.WebSocketDevice
{
  public class DeviceLayerBroadcasts
  {
    /// <summary>
    /// Guards PublishedPowerValues, which is static and so shared by every instance and every
    /// SubscribeToDevices call; both the power subscription and the periodic logger take this lock.
    /// </summary>
    private static readonly object Sync = new object();
    /// <summary>
    /// Keyed by device id; each list holds the power readings since the last 10-second log, with
    /// null readings kept as null.
    /// </summary>
    private static readonly Dictionary<string, List<int?>> PublishedPowerValues = new Dictionary<string, List<int?>>();
    private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;
    private readonly IDeviceService _deviceService;

    public DeviceLayerBroadcasts(IUserFacingDeviceDiscovery deviceDiscoveryTracking, IDeviceService deviceService)
    {
      _deviceDiscoveryTracking = deviceDiscoveryTracking;
      _deviceService = deviceService;
    }

    public LifetimeManager SubscribeToDevices(Action<DeviceMessage> deviceMessageHandler)
    {
      // Owns every subscription made below; the caller disposes it to stop all messages.
      var lifetimeManager = new LifetimeManager();

      // purge all tracked device information
      var deviceLifetimeManagers = new Dictionary<string, LifetimeManager>();
      // The dictionary is local to this call, so each subscriber tracks its own devices; on
      // disposal each per-device manager is disposed before the map is emptied.
      lifetimeManager.Register(Disposable.Create(() =>
                                                  {
                                                    foreach (var manager in deviceLifetimeManagers.Values)
                                                      manager.Dispose();
                                                    deviceLifetimeManagers.Clear();
                                                  }));

      // StartWith seeds each availability stream with the current support flag so CombineLatest
      // emits at once instead of waiting for both streams; BLE counts as available when either
      // Bluegiga or Bluetooth is.
      var bleSupported = _deviceService.BluegigaAvailable.StartWith(_deviceService.HasBluegigaSupport)
                          .CombineLatest(_deviceService.BluetoothAvailable.StartWith(_deviceService.HasBluetoothSupport), (bgAvail, btAvail) => { return (bgAvail || btAvail); });

      var antSupported = _deviceService.AntAvailable.StartWith(_deviceService.HasAntSupport);

      // Emits on a change of either side, e.g. ANT true with BLE going false to true yields
      // availability (true, true).
      lifetimeManager.Register(antSupported.CombineLatest(bleSupported, (ant, bt) => new NetworkAvailability(ant, bt))
                                           .Subscribe(deviceMessageHandler));

      //report removed or discovered Devices
      lifetimeManager.Register(_deviceDiscoveryTracking.DeviceDiscoveredOrLostOrTransitioned
                                                        .StartWith(from d in _deviceDiscoveryTracking.DiscoveredDevices select DiscoveredDevicesChangedEvent.ForDeviceDiscovered(d))
                                                        .Subscribe(r =>
                                                                    {
                                                                      // The StartWith seed replays already discovered
                                                                      // devices as discovery events before live ones
                                                                      // arrive. One event may carry both a lost and a
                                                                      // discovered device; the lost side is handled first,
                                                                      // so a device lost and found under the same id gets
                                                                      // a fresh manager.
                                                                      if (r.LostDevice != null)
                                                                      {
                                                                        deviceMessageHandler(new DeviceLostMessage(r.LostDevice));
                                                                        var id = r.LostDevice.Id;
                                                                        if (deviceLifetimeManagers.ContainsKey(id))
                                                                        {
                                                                          deviceLifetimeManagers[id].Purge();
                                                                          deviceLifetimeManagers.Remove(id);
                                                                        }
                                                                      }

                                                                      if (r.DiscoveredDevice != null)
                                                                      {
                                                                        var id = r.DiscoveredDevice.Id;
                                                                        deviceMessageHandler(new DeviceDiscoveredMessage(r.DiscoveredDevice));
                                                                        // An id already tracked is only re-announced, not
                                                                        // resubscribed, so its streams are not forwarded
                                                                        // twice.
                                                                        if (!deviceLifetimeManagers.ContainsKey(id))
                                                                        {
                                                                          var device = r.DiscoveredDevice;
                                                                          deviceLifetimeManagers[id] = BroadcastForDevice(deviceMessageHandler, device, id);
                                                                        }
                                                                      }
                                                                    }));

      //periodically report on last sent power
      lifetimeManager.Register(Observable.Interval(TimeSpan.FromSeconds(10))
                                          .Subscribe(x =>
                                                      {
                                                        // Formatting and clearing happen under the lock so a
                                                        // reading added between Join and Clear is not
                                                        // dropped. E.g. a list [250, null, 260] logs
                                                        // "250,null,260" and is emptied; the key stays with
                                                        // an empty list.
                                                        lock (Sync)
                                                        {
                                                          PublishedPowerValues.ForEach(d =>
                                                                                        {
                                                                                          var data = string.Join(",", d.Value.Select(v => v?.ToString() ?? "null"));
                                                                                          d.Value.Clear();
                                                                                          TrackingLastFileLogger.LastInstance.WriteLine($"Published power values for {d.Key}: {data}", "DeviceLayerBroadcasts");
                                                                                        });
                                                        }
                                                      }));

      return lifetimeManager;
    }

    /// <summary>
    /// Subscribes to the device's streams, tagging each message with id, and registers them all
    /// with one manager; capability interfaces are type-tested so only streams the device
    /// implements are subscribed.
    /// </summary>
    private static LifetimeManager BroadcastForDevice(Action<DeviceMessage> deviceMessageHandler, IDevice device, string id)
    {
      var lm = new LifetimeManager();

      //these subscriptions automatically disposed
      device.UserFriendlyNetwork.Subscribe(networkType => deviceMessageHandler(new DeviceUserFriendlyNetworkChanged(networkType, device.Network, id))).RegisterWith(lm);
      // StartWith(device) sends the current state immediately, before any change occurs.
      device.DeviceStateChanged.StartWith(device).Subscribe(_ => deviceMessageHandler(new Messages.Devices.DeviceStateChanged(device, device.Id))).RegisterWith(lm);

      if (device is ISpindownCalibratable sd)
        sd.CalibrateReadySpeedChanged.Subscribe(speed => deviceMessageHandler(new Messages.Calibration.SpindownCalibrationReadySpeedChanged(speed, id))).RegisterWith(lm);
      // Changes are delayed 25 ms while the current info goes out at once. The emitted info value
      // is not used; the message is built from the device itself. Calibration support is null when
      // the upper-cased name starts with "KICKR BIKE ", otherwise taken from ICalibratable, and
      // null when that is not implemented.
      device.DeviceInformationChanged.Delay(TimeSpan.FromMilliseconds(25))
            .StartWith(device.DeviceInformation)
            .Subscribe(deviceInfo => deviceMessageHandler(new Messages.Devices.DeviceInfoChanged(id, device.Name.ToUpperInvariant().StartsWith("KICKR BIKE ") == true ? null : ((device as ICalibratable)?.IsCalibrationSupported), (device as ITrainerDevice)?.DefaultTestMode)))
            .RegisterWith(lm);
      device.SignalStrength.Subscribe(strength => deviceMessageHandler(new Messages.Devices.DeviceSignalStrengthChanged(strength, id))).RegisterWith(lm);
      device.BatteryLevel.Subscribe(level => deviceMessageHandler(new Messages.Devices.DeviceBatteryLevelChanged(level, id))).RegisterWith(lm);
      device.HardwareVersionChanged.Subscribe(v => deviceMessageHandler(new Messages.Devices.HardwareVersionUpdated(v, id))).RegisterWith(lm);
      device.SoftwareVersionChanged.Subscribe(v => deviceMessageHandler(new Messages.Devices.SoftwareVersionUpdated(v, id))).RegisterWith(lm);

      if (device is ICadenceDevice cd)
        cd.CadenceUpdated.Subscribe(cadence => deviceMessageHandler(new Messages.Devices.CadenceUpdated(cadence.Value, id))).RegisterWith(lm);

      if (device is IHeartRateDevice hd)
        hd.HeartRateUpdated.Subscribe(heartRate => deviceMessageHandler(new Messages.Devices.HeartRateUpdated(heartRate.Value, id))).RegisterWith(lm);

      // Each reading is forwarded and also recorded under device.Id for the 10-second log in
      // SubscribeToDevices.
      if (device is IPowerDevice pd)
        pd.PowerUpdated.Subscribe(power =>
                                    {
                                      deviceMessageHandler(new Messages.Devices.DevicePowerChanged(power.Value, id));
                                      // track for 10s intervals
                                      lock (Sync)
                                      {
                                        if (!PublishedPowerValues.ContainsKey(device.Id))
                                          PublishedPowerValues[device.Id] = new List<int?>();
                                        PublishedPowerValues[device.Id].Add(power.Value);
                                      }
                                    })
                     .RegisterWith(lm);

      if (device is ISpeedDevice sd2)
        sd2.SpeedUpdated.Subscribe(speed => deviceMessageHandler(new Messages.Devices.SpeedUpdated(speed.Value, id))).RegisterWith(lm);

      // Spindown takes precedence: a device implementing both interfaces only has its spindown
      // results forwarded.
      if (device is ISpindownCalibratable sc)
      {
        sc.SpindownCompleted.Subscribe(result => deviceMessageHandler(new Messages.Calibration.SpindownCalibrationCompleted(result, id))).RegisterWith(lm);
        sc.SpindownFailure.Subscribe(result => deviceMessageHandler(new Messages.Calibration.SpindownCalibrationFailure(result, id))).RegisterWith(lm);
      }
      else if (device is IZeroCalibratable zc)
      {
        zc.ZeroCalibrationCompleted.Subscribe(result => deviceMessageHandler(new Messages.Calibration.ZeroCalibrationCompleted(result, id))).RegisterWith(lm);
        zc.ZeroCalibrationFailure.Subscribe(result => deviceMessageHandler(new Messages.Calibration.ZeroCalibrationFailure(result, id))).RegisterWith(lm);
      }

      if (device is ICalibratable cd2)
      {
        cd2.IsCalibratingChanged.Subscribe(result => deviceMessageHandler(new Messages.Calibration.IsCalibratingChanged(result, id))).RegisterWith(lm);
        cd2.IsCalibrationReady.Subscribe(result => deviceMessageHandler(new Messages.Calibration.IsCalibrationReady(result, id))).RegisterWith(lm);
      }

      // Take(1) forwards only the first manufacturer and model id each stream emits.
      if (device is AbstractAntDevice antDevice)
      {
        antDevice.ManufacturerId.Take(1).Subscribe(manufacturerId => deviceMessageHandler(new AntManufacturerIdMessage(antDevice.Id, manufacturerId))).RegisterWith(lm);
        antDevice.ModelId.Take(1).Subscribe(modelId => deviceMessageHandler(new Messages.Devices.AntModelIdMessage(device.Id, modelId))).RegisterWith(lm);
      }

      if (device is AbstractBlueDevice blueDevice)
      {
        blueDevice.ManufacturerName.Take(1).Subscribe(manufacturerName => deviceMessageHandler(new BluetoothManufacturerNameMessage(blueDevice.Id, manufacturerName))).RegisterWith(lm);
      }

      return lm;
    }
  }
}
