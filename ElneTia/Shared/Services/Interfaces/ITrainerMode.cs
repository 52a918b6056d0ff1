/*
 * Exposes a TrainerMode value and a method that returns a log string.
 */
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Shared.Services.Interfaces
{
    public interface ITrainerMode
    {
        string Log();

        TrainerMode Mode { get; }
    }
}
