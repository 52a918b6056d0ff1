/*
 * Trainer mode at a standard level; Increment and Decrement each return an IStandardMode instead
 * of void.
 */
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IStandardMode : ITrainerMode
    {
        StandardLevel Level { get; }
        IStandardMode Increment();
        IStandardMode Decrement();
    }
}
