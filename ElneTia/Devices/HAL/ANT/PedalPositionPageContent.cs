/*
 * Mutable holder for average cadence, rider position and per-side platform centre offsets. The
 * offsets are null when not set.
 */
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Devices.HAL.ANT
{
    public class PedalPositionPageContent
    {
        public int CadenceAvgRevolutionsPerMinute;

        public int? LeftPlatformCenterOffset;

        public int? RightPlatformCenterOffset;

        public RiderPosition RiderPosition;
    }
}
