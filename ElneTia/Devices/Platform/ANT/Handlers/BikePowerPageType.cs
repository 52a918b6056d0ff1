/*
 * Bike power page numbers stored as byte values.
 */
namespace ElneTia.Devices.Platform.ANT.Handlers
{

    public enum BikePowerPageType : byte
    {
        Calibration = 0x01,
        Parameters = 0x02,
        MeasurementOutput = 0x03,
        PowerOnly = 0x10,
        WheelTorque = 0x11,
        CrankTorque = 0x12,
        /// <summary>
        /// It has no explicit value, so it takes CrankTorque plus one, which is 0x13; inserting a
        /// member before it would shift that number.
        /// </summary>
        CyclingDynamics,
        Fec = 0x19,
        CrankTorqueFrequency = 0x20,
        Kickr = 0xA5
    }

}
