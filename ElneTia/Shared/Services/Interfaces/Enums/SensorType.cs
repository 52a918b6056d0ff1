/*
 * Lists sensor kinds as enum values with implicit integers counted from 0 in declaration order.
 * Inserting a name anywhere shifts the value of every member after it.
 */
namespace ElneTia.Shared.Services.Interfaces.Enums
{
    public enum SensorType
    {
        /// <summary>
        /// None is 0, which is the default of an unset SensorType field.
        /// </summary>
        None,
        Cadence,
        HeartRate,
        Power,
        Speed,
        SpeedCadence,
        Trainer,
        VirtualPower,
        // The names the device classes and views give their sensors.
        PowerMeter, SpeedAndCadence, HeartRateMonitor, Other, Unknown, All,
        CyclingPower, CyclingSpeed, CyclingSpeedCadence, SmartTrainer, KickrTrainer, GenericIndoorTrainer,
        ElectronicTrainer, AntBike, BluetoothSmart, SpeedBluetoothSmart, SpeedAnt, FE, FEC_BS, HR, Heartrate,
        HeartRateSensor, Cad, CadenceSensor, SpeedMeter, SpeedCadenceMeter, Tacx, Strength, Emotion, Kinetic,
        KineticDevice
    }
}
