/*
 * Creates the erg, resistance and standard trainer modes from one setting each. The value-type
 * modes are boxed when returned as ITrainerMode.
 */
namespace ElneTia.Devices.Client.TrainerModes
{
    using Shared.Services.Interfaces.Enums;
    using Interfaces.Devices;

    public class TrainerModeFactory : ITrainerModeFactory
    {
        public ITrainerMode CreateErgMode(ushort watts) => new ErgMode(watts);

        public ITrainerMode CreateResistanceMode(float scale) => new ResistanceMode(scale);

        public ITrainerMode CreateStandardMode(StandardLevel level) => new StandardMode(level);
    }
}
