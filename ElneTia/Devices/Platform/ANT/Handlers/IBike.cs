/*
 * Three device contracts that each add an update method: power and cadence take nullable ints,
 * while speed takes a nullable wheel RPM instead of a speed.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public interface IUpdatablePowerDevice : IPowerDevice, IDevice
    {
        void UpdatePower(int? power);
    }

    public interface IUpdatableCadenceDevice : ICadenceDevice, IDevice
    {
        void UpdateCadence(int? cadence);
    }

    public interface IUpdatableSpeedDevice : ISpeedDevice, IDevice, IHasWheelCircumference
    {
        void UpdateSpeed(int? wheelRpm); 
    }
}
