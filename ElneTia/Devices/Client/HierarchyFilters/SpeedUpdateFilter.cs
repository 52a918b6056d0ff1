/*
 * Returns true for a speed update only when no other connected device in LastValues blocks it. A
 * null or zero update yields to any nonzero value, and to a null or zero value that passes
 * NotAccidentalPairing. For a nonzero update, only nonzero values block, and which types block
 * depends on the updating device. Trainers yield to any non-trainer. Power devices yield to
 * cadence and plain speed devices. Cadence devices yield to plain speed devices. Each type also
 * yields to its own type when NotAccidentalPairing holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Client.HierarchyFilters
{
  [Preserve(AllMembers = true)]
  public class SpeedUpdateFilter : AbstractDeviceUpdateFilter<ISpeedDevice, double?>, ISpeedUpdateFilter
  {
    protected override bool FilterInternal(IDeviceUpdate<ISpeedDevice, double?> speedUpdate)
    {
      if (!speedUpdate.Value.HasValue || speedUpdate.Value.Value.Equals(0))
      {
        return !LastValues.Any(kvp =>
        {
          if (kvp.Key != speedUpdate.Device && kvp.Key.State == DeviceState.Connected)
          {
            // both are null or zero
            if (!kvp.Value.HasValue || kvp.Value.Value.Equals(0D))
              return NotAccidentalPairing(kvp.Key, speedUpdate.Device);

            // A nonzero value from the other device always blocks a null or zero update.
            return true;
          }

          return false;
        });
      }

      // if this is trainer, we have to ensure there was not accidental dual pairing
      if (speedUpdate.Device is ITrainerDevice)
      {
        // Trainer is checked before power and cadence, so a device implementing several of these
        // interfaces always takes this branch.
        return !LastValues.Any(kvp =>
          IsDeviceUpdatingAndNotTheCurrentDevice(speedUpdate, kvp) &&
          (!(kvp.Key is ITrainerDevice) || NotAccidentalPairing(kvp.Key, speedUpdate.Device))
        );
      }

      // if this is power, we have to ignore trainer
      // IMPORTANT - ignoring from update, but not from paring
      if (speedUpdate.Device is IPowerDevice)
      {
        return !LastValues.Any(kvp =>
        {
          return IsDeviceUpdatingAndNotTheCurrentDevice(speedUpdate, kvp) &&
                 (!(kvp.Key is IPowerDevice) && !(kvp.Key is ITrainerDevice) ||
                  (kvp.Key is IPowerDevice && !(kvp.Key is ITrainerDevice) && NotAccidentalPairing(kvp.Key, speedUpdate.Device)));
        });
      }

      // if this is cadence, we have to ignore trainer & power
      // IMPORTANT - ignoring from update, but not from paring
      if (speedUpdate.Device is ICadenceDevice)
      {
        return !LastValues.Any(kvp =>
        {
          return IsDeviceUpdatingAndNotTheCurrentDevice(speedUpdate, kvp) &&
                 (!(kvp.Key is IPowerDevice) && !(kvp.Key is ITrainerDevice) && !(kvp.Key is ICadenceDevice) ||
                  (kvp.Key is ICadenceDevice && !(kvp.Key is IPowerDevice) && !(kvp.Key is ITrainerDevice) &&
                   NotAccidentalPairing(kvp.Key, speedUpdate.Device)));
        });
      }

      // A plain speed sensor yields only to another plain speed sensor that passes
      // NotAccidentalPairing.
      return !LastValues.Any(kvp =>
      {
        return IsDeviceUpdatingAndNotTheCurrentDevice(speedUpdate, kvp) &&
               (!(kvp.Key is IPowerDevice) && !(kvp.Key is ITrainerDevice) && !(kvp.Key is ICadenceDevice) &&
                NotAccidentalPairing(kvp.Key, speedUpdate.Device));
      });
    }

    /// <summary>
    /// True only for another connected device whose last value is present and nonzero, so null or 0
    /// never blocks a nonzero update.
    /// </summary>
    private static bool IsDeviceUpdatingAndNotTheCurrentDevice(IDeviceUpdate<ISpeedDevice, double?> speedUpdate,
      KeyValuePair<ISpeedDevice, double?> kvp) =>
      kvp.Key != speedUpdate.Device && kvp.Key.State == DeviceState.Connected &&
      (kvp.Value.HasValue && !kvp.Value.Value.Equals(0D));
  }
}
