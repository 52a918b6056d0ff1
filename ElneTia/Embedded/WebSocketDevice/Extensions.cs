/*
 * Look up a discovered device by id and require it to be of a given type. A null or empty id
 * returns null without searching; a missing device is logged and yields default, while a device of
 * the wrong type throws.
 */
using System;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice
{
  public static class Extensions
  {
    public static IDevice GetDiscoveredDevice(this IUserFacingDeviceDiscovery d, string deviceId)
    {
      return string.IsNullOrEmpty(deviceId) ? null : d.DiscoveredDevices.FirstOrDefault(x => x.Id == deviceId);
    }

    public static T GetDeviceOfType<T>(this IUserFacingDeviceDiscovery d, string deviceId, string logContext)
    {
      var device = d.GetDiscoveredDevice(deviceId);
      if (device == null)
      {
        TrackingLastFileLogger.LastInstance.WriteLine($"Unable to find device {deviceId}.", logContext, false);
        return default;
      }
      // Absence is a soft failure, but a present device of the wrong type is treated as a caller
      // error.
      if (device is not T t)
        throw new Exception(
          $"{logContext} trying to use device {deviceId} that is not {typeof(T)}");
      
      return t;
    }
  }
}
