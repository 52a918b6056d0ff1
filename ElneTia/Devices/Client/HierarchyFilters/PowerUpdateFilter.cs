/*
 * Returns true for a power update only when no other connected device in LastValues blocks it. A
 * valueless update is blocked by any device with a value, or by one without a value that passes
 * NotAccidentalPairing. A virtual device yields to any non-virtual device with a value. A trainer
 * yields to any plain power device with a value, and to another trainer that passes
 * NotAccidentalPairing. A plain power device yields only to a plain one that passes
 * NotAccidentalPairing.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Client.HierarchyFilters
{
  [Preserve(AllMembers = true)]
  public class PowerUpdateFilter : AbstractDeviceUpdateFilter<IPowerDevice, int?>, IPowerUpdateFilter
  {
    protected override bool FilterInternal(IDeviceUpdate<IPowerDevice, int?> powerUpdate)
    {
      // in this case where value is null
      if (!powerUpdate.Value.HasValue)
      {
        return !LastValues.Any(kvp =>
          kvp.Key != powerUpdate.Device &&
          kvp.Key.State == DeviceState.Connected &&
          (kvp.Value.HasValue || NotAccidentalPairing(kvp.Key, powerUpdate.Device)));
      }

      if (powerUpdate.Device is IVirtualPowerDevice)
      {
        return !LastValues.Any(kvp =>
          kvp.Key != powerUpdate.Device &&
          kvp.Key.State == DeviceState.Connected &&
          kvp.Value.HasValue &&
          (!(kvp.Key is IVirtualPowerDevice) || NotAccidentalPairing(kvp.Key, powerUpdate.Device)));
      }

      if (powerUpdate.Device is ITrainerDevice)
      {
        return !LastValues.Any(kvp =>
          kvp.Key != powerUpdate.Device &&
          kvp.Key.State == DeviceState.Connected &&
          kvp.Value.HasValue &&
          (!(kvp.Key is IVirtualPowerDevice) && !(kvp.Key is ITrainerDevice) ||
           (kvp.Key is ITrainerDevice && NotAccidentalPairing(kvp.Key, powerUpdate.Device))));
      }

      return !LastValues.Any(kvp =>
        kvp.Key != powerUpdate.Device &&
        kvp.Key.State == DeviceState.Connected &&
        kvp.Value.HasValue &&
        !(kvp.Key is IVirtualPowerDevice) &&
        !(kvp.Key is ITrainerDevice) &&
        NotAccidentalPairing(kvp.Key, powerUpdate.Device));
    }

    /// <summary>
    /// Drops devices that are flagged OutputCadenceOnly, so they never block here. A new dictionary
    /// is built on each read, so each Any call rebuilds it.
    /// </summary>
    protected override IDictionary<IPowerDevice, int?> LastValues =>
      base.LastValues.Where(kvp => !(kvp.Key is IOptionalCadenceOnlyDevice power && power.OutputCadenceOnly))
        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
  }
}
