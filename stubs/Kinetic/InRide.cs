// Stand-in for the Kinetic SDK's InRide codec, which is not served. The maker's data formats are
// not known here: decoding throws, so callers (which catch) report no reading, and the command
// data is empty.
using System;
using Kinetic.Models;

namespace Kinetic
{
    public static class InRide
    {
        public enum SensorState
        {
            StartState,
            ImuStationaryCheck,
            ImuWarmup,
            ImuSpindown,
            SpindownResult,
        }

        public enum SensorCalibrationResult
        {
            PassCalibration,
            Fail_Too_Short,
            Fail_Too_Long,
            Fail_Middle_Sensor,
        }

        public static InRidePowerData ProcessPowerData(byte[] data, byte[] systemId)
        {
            throw new NotSupportedException("The InRide data format is the Kinetic SDK's, which this stand-in does not have.");
        }

        public static byte[] StartCalibrationCommandData(byte[] systemId) => Array.Empty<byte>();

        public static byte[] StopCalibrationCommandData(byte[] systemId) => Array.Empty<byte>();
    }
}
