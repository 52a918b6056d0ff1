/*
 * Maps each sensor type to the device category of the same name, as an extension method on
 * SensorType.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    using Shared.Services.Interfaces.Enums;

    public static class DeviceCategoryUtil
    {
        public static DeviceCategory ToDeviceCategory(this SensorType sensorType)
        {
            switch (sensorType)
            {
                case SensorType.None:
                    return DeviceCategory.None;
                case SensorType.Cadence:
                    return DeviceCategory.Cadence;
                case SensorType.HeartRate:
                    return DeviceCategory.HeartRate;
                case SensorType.Power:
                    return DeviceCategory.Power;
                case SensorType.Speed:
                    return DeviceCategory.Speed;
                case SensorType.SpeedCadence:
                    return DeviceCategory.SpeedCadence;
                case SensorType.Trainer:
                    return DeviceCategory.Trainer;
                case SensorType.VirtualPower:
                    return DeviceCategory.VirtualPower;
                // Any sensor type not listed, including an integer cast to the enum, maps to None
                // instead of throwing. Callers therefore can't tell an unknown sensor type apart
                // from SensorType.None.
                default:
                    return DeviceCategory.None;
            }
        }
    }
}
