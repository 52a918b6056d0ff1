/*
 * Builds a zero-calibration result from a payload, with auto-zero reported as not supported.
 */
namespace ElneTia.Devices.Client
{
    using Interfaces.Devices;
    
    public class CtfCalibrationResult : ZeroCalibrationResult
    {
        /// <summary>
        /// Byte 6 is the high byte and byte 7 the low byte, so 0xFF then 0x38 gives -200.
        /// </summary>
        public CtfCalibrationResult(byte[] dataPayload, CalibrationStatus status) 
            : base((int)(short) (((dataPayload[7]) | (dataPayload[6] << 8))), AutoZeroStatus.NotSupported, status)
        {
        }
    }
}
