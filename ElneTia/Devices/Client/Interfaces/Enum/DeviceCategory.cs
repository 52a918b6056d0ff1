/*
 * Device categories, with None as the default zero value; SpeedCadence is marked obsolete in
 * favour of Cadence or Speed.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum DeviceCategory
    {
        None,
        Cadence,
        HeartRate,
        Power,
        Speed,
        [System.Obsolete("Please use Cadence or Speed instead")]
        SpeedCadence,
        Trainer,
        VirtualPower,
        FluidTrainer,
    }
}
