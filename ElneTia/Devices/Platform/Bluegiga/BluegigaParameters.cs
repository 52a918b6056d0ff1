/*
 * Fixed intervals for dongle detection, lost-device checks and dongle pings, plus scan and
 * connection constants, all static or const with no state.
 */
using System;

namespace ElneTia.Devices.Platform.Bluegiga
{
   public class BluegigaParameters
   {
      public static readonly TimeSpan DongleDetectionInterval = TimeSpan.FromSeconds(1);
      public static readonly TimeSpan LostDeviceInterval = TimeSpan.FromSeconds(1);
      public static readonly TimeSpan DonglePingInterval = TimeSpan.FromSeconds(30);

      public class ScanParameters
      {
         /// <summary>
         /// The scan window is half the scan interval.
         /// </summary>
         public const ushort ScanInterval = 200;
         public const ushort ScanWindow = 100;
      }

      public class ConnectionParameters
      {
         public const ushort IntervalMinimum = 24;
         public const ushort IntervalMaximum = 360;
         public const ushort DefaultTimeout = 200;
         public const ushort DefaultLatency = 0;
      }
   }
}
