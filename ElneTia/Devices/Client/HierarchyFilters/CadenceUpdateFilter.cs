/*
 * Decides whether a cadence update returns true by checking whether the last value of any other
 * connected device outranks it. A positive value ranks above zero, and zero ranks above null. A
 * higher-ranked candidate always blocks the update. At equal rank, a candidate blocks only when
 * NotFromIntermitentDevice holds: its CadencePrecedence is greater than that of the updating
 * device, or the two are equal and NotAccidentalPairing holds. GetPrecedence maps a device to that
 * enum by testing the trainer, power and speed interfaces in that order.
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
  public class CadenceUpdateFilter : AbstractDeviceUpdateFilter<ICadenceDevice, int?>, ICadenceUpdateFilter
  {
    protected override bool FilterInternal(IDeviceUpdate<ICadenceDevice, int?> update)
    {
      // we exclude all but connected device from candidates (we don't have to care about them)
      var candidates = LastValues.Where(kvp => kvp.Key != update.Device && IsDeviceConnected(kvp)).ToArray();

      // check empty
      if (!candidates.Any())
        return true;

      if (IsValuePositive(update))
      {
        return !candidates.Any(
          x => IsValuePositive(x) && NotFromIntermitentDevice(x.Key));
      }

      if (IsValueZero(update))
      {
        return !candidates.Any(
          x =>
          {
            return IsValuePositive(x) || (IsValueZero(x) && NotFromIntermitentDevice(x.Key));
          });
      }

      if (IsValueNull(update))
      {
        return !candidates.Any(
          x => IsValuePositive(x) || IsValueZero(x) || (IsValueNull(x) && NotFromIntermitentDevice(x.Key)));
      }

      // Reached only for a negative value, which none of the three checks above covers.
      return false;

      // Example: a trainer update (Trainer = 0) against a connected plain cadence sensor (Cadence
      // = 3) gives 3 > 0, so at equal rank the sensor's value blocks the trainer's. With two
      // trainers, NotAccidentalPairing decides.
      bool NotFromIntermitentDevice(ICadenceDevice otherDevice)
      {
        var precedenceOnlyPresent = GetPrecedence(otherDevice) > GetPrecedence(update.Device);
        var precedencePresentAndNotAccidentalPairing = GetPrecedence(update.Device).Equals(GetPrecedence(otherDevice)) &&
                                                       NotAccidentalPairing(otherDevice, update.Device);

        return precedenceOnlyPresent || precedencePresentAndNotAccidentalPairing;
      }
    }

    private static bool IsDeviceConnected(KeyValuePair<ICadenceDevice, int?> kvp) =>
      kvp.Key.State == DeviceState.Connected;

    private static bool IsValueNull(IDeviceUpdate<ICadenceDevice, int?> update) =>
      !update.Value.HasValue;

    private static bool IsValueNull(KeyValuePair<ICadenceDevice, int?> kvp) =>
      !kvp.Value.HasValue;

    private static bool IsValueZero(KeyValuePair<ICadenceDevice, int?> kvp) =>
      kvp.Value.HasValue && kvp.Value.Value == 0;

    private static bool IsValuePositive(KeyValuePair<ICadenceDevice, int?> kvp) =>
      kvp.Value.HasValue && kvp.Value.Value > 0;

    private static bool IsValuePositive(IDeviceUpdate<ICadenceDevice, int?> kvp) =>
      kvp.Value.HasValue && kvp.Value.Value > 0;

    private bool IsValueZero(IDeviceUpdate<ICadenceDevice, int?> update) =>
      update.Value.HasValue && update.Value.Value == 0;

    /// <summary>
    /// Trainer is tested first, so a device that is both trainer and power gets Trainer; a device
    /// matching none of the three interfaces gets Cadence.
    /// </summary>
    private static CadencePrecedence GetPrecedence(IDevice device)
    {
      if (device is ITrainerDevice)
        return CadencePrecedence.Trainer;
      if (device is IPowerDevice)
        return CadencePrecedence.Power;
      if (device is ISpeedDevice)
        return CadencePrecedence.Speed;
      return CadencePrecedence.Cadence;
    }

    enum CadencePrecedence
    {
      Trainer,
      Power,
      Speed,
      Cadence
    }
  }
}
