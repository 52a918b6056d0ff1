/*
 * Immutable value type for a trainer load given as a scale factor. Applying it hands the mode to
 * the device's resistance setter. Equality and hashing use only the scale, and the hash is mixed
 * with the type name's hash.
 */
namespace ElneTia.Devices.Client.TrainerModes
{
    using System;
    using Shared.Services.Interfaces;
    using Shared.Services.Interfaces.Enums;
    using Interfaces.Devices;

    public struct ResistanceMode : IResistanceMode, IEquatable<ResistanceMode>
    {
        private readonly float _scale;

        public ResistanceMode(float scale)
        {
            _scale = scale;
        }

        public float Scale => _scale;

        public bool Equals(ResistanceMode other)
        {
            // Uses exact float ==, so values that differ only by rounding are unequal. A NaN scale
            // isn't even equal to a copy of itself.
            return Scale == other.Scale;
        }

        public override bool Equals(object obj)
        {
            return obj is ResistanceMode && Equals((ResistanceMode)obj);
        }

        public override int GetHashCode()
        {
            return FullNameHashCode ^ Scale.GetHashCode();
        }

        public TrainerMode Mode => TrainerMode.Resistance;

        private static readonly int FullNameHashCode = typeof(ResistanceMode).FullName.GetHashCode();

        public void SetMode(ITrainerDevice trainerDevice)
        {
            trainerDevice.SetResistanceMode(this);
        }

        public string Log()
        {
            // The scale is logged as a percentage: 0.5 logs as 50%.
            return $"Load set: {GetType().Name} {Scale * 100}%";
        }
    }
}
