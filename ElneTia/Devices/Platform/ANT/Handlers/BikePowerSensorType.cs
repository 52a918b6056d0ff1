/*
 * Byte-sized bike power sensor kinds, with Unknown as zero and the default.
 */
namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public enum BikePowerSensorType : byte
    {
        Unknown = 0,
        PowerOnly = 1,
        WheelTorque = 2,
        CrankTorque = 3,
        Ctf = 4,
        Fec = 5,
        Kickr = 6
    }
}
