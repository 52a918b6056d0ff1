/*
 * Tracks seen Bluegiga devices in two dictionaries keyed by device id, discovered and lost, and
 * moves each device's peripheral data between them. A move into the discovered set publishes on
 * DeviceDiscovered, and a move into the lost set publishes on DeviceLost. ReportDeviceSeen
 * refreshes LastSeen and restores lost devices. CheckForAndReportLostDevices archives devices that
 * have gone unseen past the lost duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Extensions;

namespace ElneTia.Devices.Platform.Bluegiga
{
   public class BluegigaDiscoveryTracking
   {
      private readonly ISubject<AbstractBluegigaDevice>
         _deviceDiscovered = new Subject<AbstractBluegigaDevice>();

      private readonly ISubject<AbstractBluegigaDevice>
         _deviceLost = new Subject<AbstractBluegigaDevice>();

      private readonly IDictionary<string, BluegigaPeripheralData> _discoveredDevices =
         new Dictionary<string, BluegigaPeripheralData>();

      private readonly IDictionary<string, BluegigaPeripheralData> _lostDevices =
         new Dictionary<string, BluegigaPeripheralData>();

      public IObservable<AbstractBluegigaDevice> DeviceDiscovered => _deviceDiscovered;

      public IObservable<AbstractBluegigaDevice> DeviceLost => _deviceLost;

      /// <summary>
      /// The id must not already be in the discovered set, because Dictionary.Add throws on a
      /// duplicate key.
      /// </summary>
      public void TrackNewDevice(AbstractBluegigaDevice device, AdvertisingData advertisingData)
      {
         var peripheralData = new BluegigaPeripheralData(device, advertisingData)
         {
            LastSeen = DateTime.UtcNow
         };
         _discoveredDevices.Add(device.Id, peripheralData);

         _deviceDiscovered.OnNext(device);
      }

      /// <summary>
      /// Returns null for an id found in neither set, so the caller can tell an unknown device from
      /// a known one.
      /// </summary>
      public AbstractBluegigaDevice? ReportDeviceSeen(string deviceId)
      {
         if (_lostDevices.TryGetValue(deviceId, out var peripheralData)) // unarchive
         {
            peripheralData.LastSeen = DateTime.UtcNow;
            _lostDevices.Remove(deviceId);
            _discoveredDevices.Add(deviceId, peripheralData);

            _deviceDiscovered.OnNext(peripheralData.Device!);
            return peripheralData.Device;
         }
         else if (_discoveredDevices.TryGetValue(deviceId,
            out peripheralData)) // simple update to last seen time
         {
            peripheralData.LastSeen = DateTime.UtcNow;
            return peripheralData.Device;
         }

         return null;
      }

      public void ReportDeviceLost(string deviceId)
      {
         if (_discoveredDevices.TryGetValue(deviceId, out var peripheralData)) // archive
         {
            _discoveredDevices.Remove(deviceId);
            _lostDevices.Add(deviceId, peripheralData);

            _deviceLost.OnNext(peripheralData.Device);
         }
      }

      public void CheckForAndReportLostDevices(Func<AbstractBluegigaDevice, bool> isDeviceActive)
      {
         // Picks devices unseen for more than 15 seconds whose state shows no user intent to
         // connect. ToArray snapshots them so the dictionary can be changed inside the loop.
         foreach (var peripheralData in _discoveredDevices.Values.Where(peripheralData =>
                         peripheralData.HasNotBeenSeenForLostDuration() &&
                         !peripheralData.Device.State.ShowsUserIntentToConnect())
                     .ToArray())
         {
            var device = peripheralData.Device;
            // A device the callback reports as active stays discovered even when it has not been
            // seen.
            if (!isDeviceActive(device))
            {
               _discoveredDevices.Remove(device.Id);
               _lostDevices.Add(device.Id, peripheralData);

               _deviceLost.OnNext(device);
            }
         }
      }

      public void ReportAllDevicesLost()
      {
         // The values are copied before Clear so each entry can still be moved and reported.
         var discoveredDevices = _discoveredDevices.Values.ToArray();
         _discoveredDevices.Clear();

         discoveredDevices.ForEach(peripheralData =>
         {
            _lostDevices.Add(peripheralData.Device.Id, peripheralData);
            _deviceLost.OnNext(peripheralData.Device);
         });
      }
   }
}
