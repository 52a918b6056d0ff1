namespace ElneTia.Devices.Client.Interfaces.Enum
{
    /// <summary>
    /// Bluetooth detectors are tried highest first. The steps are ten apart, so a detector may add
    /// one to rank above its tier without reaching the next.
    /// </summary>
    public enum DeviceFactoryPriority
    {
        BrandNotKnown = 0,
        Generic = 10,
        KnownProtocol = 20,
        BrandProtocol = 30,
    }
}
