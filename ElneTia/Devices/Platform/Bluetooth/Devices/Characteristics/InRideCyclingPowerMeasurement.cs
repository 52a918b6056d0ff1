namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// The InRide sends the standard cycling power measurement.
    /// </summary>
    public class InRideCyclingPowerMeasurement : CyclingPowerMeasurement
    {
        public InRideCyclingPowerMeasurement(double wheelCircumference) : base(wheelCircumference)
        {
        }
    }
}
