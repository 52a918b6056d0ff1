/*
 * Trainer that combines the power, cadence and speed contracts with mode control: a generic
 * SetTrainerMode plus setters for erg, standard and resistance modes, a stream of mode changes,
 * settable power-match mode and offset, the supported modes, the current and default test modes,
 * and a time offset.
 */
using System;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ITrainerDevice : IPowerDevice, ICadenceDevice, ISpeedDevice
    {
        ushort DefaultErgPower { get; }

        void SetTrainerMode(ITrainerMode trainerMode);
        void SetErgMode(IErgMode ergMode);
        void SetStandardMode(IStandardMode standardMode);
        void SetResistanceMode(IResistanceMode resistanceMode);

        IObservable<ITrainerMode> TrainerModeChanged { get; }

        PowerMatch PowerMatch { get; set; }
        int MatchOffset { get; set; }
        TrainerMode[] SupportedModes { get; }
        ITrainerMode CurrentTrainerMode { get; }
        ITrainerMode DefaultTestMode { get; }
        int TrainerTimeOffset { get; }
    }
}
