/*
 * Builds trainer modes: erg from a ushort wattage, resistance from a float scale and standard from
 * a level; all three return the common ITrainerMode type.
 */
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ITrainerModeFactory
    {
        ITrainerMode CreateErgMode(ushort watts);
        ITrainerMode CreateResistanceMode(float scale);
        ITrainerMode CreateStandardMode(StandardLevel level);
    }
}
