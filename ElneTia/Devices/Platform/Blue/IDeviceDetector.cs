namespace ElneTia.Devices.Platform.Blue
{
    /// <summary>
    /// Picks a device implementation from advertising data; Priority orders detectors that claim
    /// the same data.
    /// </summary>
    public interface IDeviceDetector
    {
        int Priority { get; }
        /// <summary>
        /// If there is ambiguity about which service the characteristic belongs to, we need more context. i.e. Three ElneTia services provide the speed measurement and a fourth provides resistance
        /// control. There is no way to determine which service a speed measurement belongs to without the corresponding advertising packet, so return TRUE.
        /// </summary>
        bool NeedsMoreInformation(AdvertisingData advertisingData);
        /// <summary>
        /// Says whether this detector can build a device from the given advertising data.
        /// </summary>
        bool CanCreate(AdvertisingData advertisingData);
    }
}
