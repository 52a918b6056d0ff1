/*
 * Immutable value type for a stepped trainer level, applied through the device's standard-mode
 * setter. Increment and Decrement return new modes one level away, held at Nine and None at the
 * ends.
 */
namespace ElneTia.Devices.Client.TrainerModes
{
    using System;
    using Interfaces.Devices;
    using Shared.Services.Interfaces;
    using Shared.Services.Interfaces.Enums;

    public struct StandardMode : IStandardMode, IEquatable<StandardMode>
    {
        private readonly StandardLevel _level;

        public StandardMode(StandardLevel level)
        {
            _level = level;
        }

        public StandardLevel Level => _level;

        public bool Equals(StandardMode other)
        {
            return Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return obj is StandardMode && Equals((StandardMode)obj);
        }

        public override int GetHashCode()
        {
            return FullNameHashCode ^ (int)Level;
        }

        /// <summary>
        /// Adds one to the enum's underlying number, so the next level is whichever member has that
        /// number. At Nine it stays Nine.
        /// </summary>
        public IStandardMode Increment() =>
            new StandardMode(_level == StandardLevel.Nine ? StandardLevel.Nine : _level + 1);

        /// <summary>
        /// At None the level stays None. From any other level the underlying number drops by one.
        /// </summary>
        public IStandardMode Decrement() =>
            new StandardMode(_level == StandardLevel.None ? StandardLevel.None : _level - 1);

        public string Log()
        {
            return $"Load set: {GetType().Name} {Level}";
        }

        public TrainerMode Mode => TrainerMode.Standard;

        private static readonly int FullNameHashCode = typeof(StandardMode).FullName.GetHashCode();
        
        public void SetMode(ITrainerDevice trainerDevice)
        {
            trainerDevice.SetStandardMode(this);
        }
    }
}
