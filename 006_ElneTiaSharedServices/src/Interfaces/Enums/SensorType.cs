namespace ElneTia.Shared.Services.Interfaces.Enums
{
    public enum SensorType
    {
        /// <summary>
        /// Default value, so an unset sensor type reads as None.
        /// </summary>
        None,
        Cadence,
        HeartRate,
        Power,
        Speed,
        SpeedCadence,
        Trainer,
        VirtualPower
    }
}
