/*
 * Byte arrays naming GATT characteristics, used for matching against characteristic IDs read from
 * a device. Each field is a readonly reference to a mutable array, so writing one of its elements
 * changes the value for every user. Compare them by content, as with SequenceEqual, not by
 * reference.
 */
namespace ElneTia.Devices.Platform.Bluetooth
{
    public static class CharacteristicUuids
    {
        public static readonly byte[] BatteryLevel = {0x19, 0x2A};
        public static readonly byte[] CyclingSpeedAndCadenceMeasurement = {0x5b, 0x2a};
        public static readonly byte[] CyclingPowerMeasurement = {0x63, 0x2a};
        public static readonly byte[] FitnessMachineFeature = {0xCC, 0x2A};
        public static readonly byte[] IndoorBikeData = { 0xd2, 0x2a };
        public static readonly byte[] TrainingStatus = { 0xd3, 0x2a };
        public static readonly byte[] SupportedSpeedRange = { 0xd4, 0x2a };
        public static readonly byte[] SupportedResistanceLevelRange = { 0xd6, 0x2a };
        public static readonly byte[] SupportedHeartRateRange = { 0xd7, 0x2a };
        public static readonly byte[] SupportedPowerRange = { 0xD8, 0x2A };
        public static readonly byte[] FitnessMachineControlPoint = { 0xD9, 0x2A };
        public static readonly byte[] FitnessMachineStatus = { 0xda, 0x2a };
        public static readonly byte[] SensorLocation = {0x5D, 0x2A};
        private static readonly byte[] WahooAdvancedFitnessMachineControlPoint = new byte[] {0x8B, 0xEB, 0x9F, 0x0F, 0x50, 0xF1, 0xFA, 0x97, 0xB3, 0x4A, 0x7D, 0x0A, 0x37, 0xE0, 0x26, 0xA0};
    }
}
