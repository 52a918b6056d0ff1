/*
 * Pairs a start and end tick with a start and end angle in degrees.
 */
namespace ElneTia.Shared.Services.Domain
{
    public class PeakPowerPhaseTarget
    {
        public int StartTick { get; set; }

        public int EndTick { get; set; }

        public float StartAngleDegrees { get; set; }

        public float EndAngleDegrees { get; set; }
    }
}
