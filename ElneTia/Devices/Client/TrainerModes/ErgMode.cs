/*
 * Value type for a trainer load that targets a set power. Applying it hands the mode to the
 * device's erg setter. Equality and hashing use only the power. The hash is mixed with the hash of
 * the type's full name, so modes of other types with the same number need not collide.
 */
namespace ElneTia.Devices.Client.TrainerModes
{
    using System;
    using Shared.Services.Interfaces;
    using Shared.Services.Interfaces.Enums;
    using Interfaces.Devices;

    public struct ErgMode : IErgMode, IEquatable<ErgMode>
    {
        public ErgMode(ushort power)
        {
            _power = power;
        }

        public ushort Power
        {
            get { return _power; }
            set { _power = value; }
        }

        public bool Equals(ErgMode other)
        {
            return Power == other.Power;
        }

        public override bool Equals(object obj)
        {
            return obj is ErgMode && Equals((ErgMode)obj);
        }

        public override int GetHashCode()
        {
            // For example, power 200 gives the type-name hash XOR 200.
            return FullNameHashCode ^ Power;
        }

        private static readonly int FullNameHashCode = typeof(ErgMode).FullName.GetHashCode();
        private ushort _power;

        public string Log()
        {
            return $"Load set: {GetType().Name} {Power}";
        }

        public TrainerMode Mode => TrainerMode.Erg;
        /// <summary>
        /// Passing this struct copies it, so later changes to Power on this variable don't reach
        /// what the device received.
        /// </summary>
        public void SetMode(ITrainerDevice trainerDevice)
        {
            trainerDevice.SetErgMode(this);
        }
    }
}
