/*
 * When the last recorded update held a value, only updates from that same device return true.
 * Otherwise any update with a value returns true, and an update without a value returns true only
 * before any update is recorded.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Client.HierarchyFilters
{
  [Preserve(AllMembers = true)]
  public class HeartRateUpdateFilter : AbstractDeviceUpdateFilter<IHeartRateDevice, int?>, IHeartRateUpdateFilter
  {
    protected override bool FilterInternal(IDeviceUpdate<IHeartRateDevice, int?> heartRateUpdate)
    {
      if (LastUpdate?.Value.HasValue is true)
        return LastUpdate?.Device == heartRateUpdate.Device;

      return heartRateUpdate.Value.HasValue || LastUpdate == null;
    }
  }
}
