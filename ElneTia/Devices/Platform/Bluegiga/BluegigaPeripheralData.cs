/*
 * Pairs a device with its advertising data and the time it was last seen, and uses that time to
 * decide whether the device counts as lost.
 */
using System;
using ElneTia.Devices.Platform.Blue;

namespace ElneTia.Devices.Platform.Bluegiga
{
   internal class BluegigaPeripheralData
   {
      internal BluegigaPeripheralData(AbstractBluegigaDevice device,
         AdvertisingData advertisingData)
      {
         Device = device;
         AdvertisingData = advertisingData;
         LastSeen = DateTime.UtcNow;
      }

      internal AdvertisingData AdvertisingData { get; }

      internal AbstractBluegigaDevice Device { get; set; }

      internal DateTime LastSeen { get; set; }

      public bool HasNotBeenSeenForLostDuration()
      {
         // Uses a fixed 15-second threshold in UTC. A device last seen at 12:00:00 counts as lost
         // only once LastSeen is strictly earlier than 15 seconds ago, that is, after 12:00:15.
         var lostDurationAgo = DateTime.UtcNow.AddSeconds(-15);
         return LastSeen < lostDurationAgo;
      }
   }
}
