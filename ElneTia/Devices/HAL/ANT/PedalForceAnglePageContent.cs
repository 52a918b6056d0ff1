/*
 * Mutable holder for one foot's pedal force angles, in binary radians, and its torque.
 * LeftRightPedalForceAggregator reads it.
 */
namespace ElneTia.Devices.HAL.ANT
{
    public class PedalForceAnglePageContent
    {
        public bool IsLeftFoot;

        public int StartAngleInBinaryRadians;

        public int EndAngleInBinaryRadians;

        public int StartPeakAngleInBinaryRadians;

        public int EndPeakAngleInBinaryRadians;

        public int TorqueInNewtonMetres;
    }
}
