namespace ElneTia.Client.Domain
{
    /// <summary>
    /// Indicates the type of change on an IDeviceInformation entity.
    /// </summary>
    public enum DeviceChangeType : byte
    {
        /// <summary>
        /// Initial marks the first report for a device; each later value names the one property
        /// that changed.
        /// </summary>
        Initial = 0,
        State = 1,
        Rssi = 2,
        Battery = 3,
        Power = 4,
        Cadence = 5,
        Speed = 6,
        HeartRate = 7,
        TrainerMode = 8
    }
}
