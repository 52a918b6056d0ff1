/*
 * Erg mode that applies a given minimum power and separately remembers a desired erg mode, which
 * can be replaced later.
 */
namespace ElneTia.Devices.Client.TrainerModes
{
    using Shared.Services.Interfaces.Enums;
    using Interfaces.Devices;

    public class MinimumErgMode : IErgMode
    {
        public MinimumErgMode(ushort minumumPower, IErgMode desiredErgMode)
        {
            Power = minumumPower;
            DesiredErgMode = desiredErgMode;
        }

        public IErgMode DesiredErgMode { get; private set; }

        /// <summary>
        /// Only Power is compared, so instances with different desired modes count as equal. A null
        /// argument throws, because other.Power is read directly.
        /// </summary>
        public bool Equals(MinimumErgMode other)
        {
            return Power == other.Power;
        }

        public override bool Equals(object obj)
        {
            return obj is MinimumErgMode other && Equals(other);
        }

        public override int GetHashCode()
        {
            return FullNameHashCode ^ Power;
        }

        public TrainerMode Mode => TrainerMode.Erg;

        private static readonly int FullNameHashCode = typeof(MinimumErgMode).FullName.GetHashCode();

        public ushort Power { get; }

        public string Log()
        {
            // The desired power prints as empty when no desired mode is held.
            return $"Load set: {nameof(MinimumErgMode)} Desired: {DesiredErgMode?.Power}, Actual: {Power}";
        }

        public void SetMode(ITrainerDevice trainerDevice)
        {
            // Unlike the struct modes, this passes the same instance. Later desired-mode updates
            // are therefore visible to whoever holds it.
            trainerDevice.SetErgMode(this);
        }

        public void UpdateDesiredErgMode(IErgMode newDesiredErgMode)
        {
            // A null argument leaves the current desired mode unchanged. The constructor, however,
            // can still store null.
            if (newDesiredErgMode == null) return;

            DesiredErgMode = newDesiredErgMode;
        }
    }
}
