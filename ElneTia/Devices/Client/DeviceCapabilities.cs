/*
 * Immutable value holding whether a pedal-to-play capable device and a power capable device exist,
 * plus a trainer time offset. Equals compares all three values, GetHashCode packs them into one
 * int, and ToString renders the object as JSON through Newtonsoft.
 */
using Newtonsoft.Json;

namespace ElneTia.Devices.Client
{
    public class DeviceCapabilities
    {
        public bool HasPedalToPlayCapableDevice { get; }
        public bool HasPowerCapableDevice { get; }
        public int TrainerTimeOffset { get; }

        public DeviceCapabilities(bool hasPedalToPlayCapableDevice, bool hasPowerCapableDevice, int trainerTimeOffset)
        {
            HasPedalToPlayCapableDevice = hasPedalToPlayCapableDevice;
            HasPowerCapableDevice = hasPowerCapableDevice;
            TrainerTimeOffset = trainerTimeOffset;
        }

        public override bool Equals(object obj)
        {
            DeviceCapabilities deviceCapabilities;
            // A null argument or one of another type yields false.
            return (deviceCapabilities = obj as DeviceCapabilities) != null &&
                deviceCapabilities.HasPedalToPlayCapableDevice == HasPedalToPlayCapableDevice &&
                deviceCapabilities.HasPowerCapableDevice == HasPowerCapableDevice &&
                deviceCapabilities.TrainerTimeOffset == TrainerTimeOffset;
        }

        public override int GetHashCode()
        {
            // Flags fill bits 0 and 1 and the offset is shifted left by 3, so true, false, 2 gives
            // 1 | 0 | 16 = 17.
            return (HasPedalToPlayCapableDevice ? 1 : 0) | 
                (HasPowerCapableDevice ? 1 : 0) << 1 | 
                TrainerTimeOffset << 3;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
