// Stand-in for the Kinetic SDK's Smart Control codec, which is not served. The maker's data
// formats are not known here: decoding throws, so callers (which catch) report no reading, and
// the command data is empty.
using System;
using Kinetic.Models;

namespace Kinetic
{
    public static class SmartControl
    {
        public enum CalibrationState
        {
            StartState,
            ReleaseFlywheelForSpindown,
            ImuStationaryCheck,
            ImuWarmup,
            ImuSpindown,
            SpindownResult,
            ImuDataCollection,
        }

        public static SmartControlPowerData ProcessPowerData(byte[] data, byte[] systemId)
        {
            throw new NotSupportedException("The Smart Control data format is the Kinetic SDK's, which this stand-in does not have.");
        }

        public static SmartControlConfigData ProcessConfigData(byte[] data)
        {
            throw new NotSupportedException("The Smart Control data format is the Kinetic SDK's, which this stand-in does not have.");
        }

        public static byte[] StartCalibrationCommandData() => Array.Empty<byte>();

        public static byte[] StopCalibrationCommandData() => Array.Empty<byte>();

        public static byte[] SetErgModeCommandData(ushort watts) => Array.Empty<byte>();

        public static byte[] SetFluidModeCommandData(byte level) => Array.Empty<byte>();

        public static byte[] SetResistanceModeCommandData(float scale) => Array.Empty<byte>();
    }
}
