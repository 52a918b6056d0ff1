/*
 * Speed device that exposes a calibrate-ready speed value together with a stream of its changes.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ISpeedCalibratable : ISpeedDevice
    {
        float CalibrateReadySpeed { get; }
        System.IObservable<float> CalibrateReadySpeedChanged { get; }
    }
}
