namespace ElneTia.Devices.Client.Interfaces.Devices
{
    /// <summary>
    /// A Kinetic trainer or sensor (InRide, InRide 2, Smart Control): power, cadence and speed, with the
    /// Kinetic spindown and its pro flywheel setting.
    /// </summary>
    public interface IKineticDevice : IPowerDevice, ICadenceDevice, ISpeedDevice, IKineticSpindownCalibratable
    {
    }
}
