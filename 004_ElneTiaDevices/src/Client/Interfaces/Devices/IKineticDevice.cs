namespace ElneTia.Devices.Client.Interfaces.Devices
{
    /// <summary>
    /// A Kinetic trainer (InRide, InRide 2, Smart Control): power, cadence and speed, with the
    /// Kinetic spindown and its pro flywheel setting.
    /// </summary>
    public interface IKineticDevice : ITrainerDevice, IPowerDevice, ICadenceDevice, ISpeedDevice, IKineticSpindownCalibratable
    {
    }
}
