/*
 * Trainer mode that carries a single read-only float scale value.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IResistanceMode : ITrainerMode
    {
        float Scale { get; }
    }
}
