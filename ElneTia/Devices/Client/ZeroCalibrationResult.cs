/*
 * Holds the outcome of an offset or zero calibration. It is built either by parsing a payload or
 * from values already decoded, and is stamped with the local time it was created.
 */
namespace ElneTia.Devices.Client
{
    using Interfaces.Devices;
    using System;

    /// <summary>
    /// Class containing the results from a Offset or ZeroCalibration request.
    /// </summary>
    public class ZeroCalibrationResult : IZeroCalibrationResult
    {
        /// <summary>
        /// The payload needs at least 8 bytes, otherwise indexing throws.
        /// </summary>
        public ZeroCalibrationResult(byte[] dataPayload, CalibrationStatus status)
        {
            unchecked
            {
                // Byte 7 is the high byte and byte 6 the low byte, read as signed 16-bit. Bytes
                // 6=0x38 and 7=0xFF give 0xFF38, which is -200.
                Offset = (short) (((dataPayload[7] & 0xFF) << 8) | ((dataPayload[6] & 0xFF)));
            }

            // Byte 2 is cast directly. A value with no matching member is kept as its raw number.
            AutoZeroStatus = (AutoZeroStatus) dataPayload[2];
            Status = status;
            // The local clock is used, not UTC.
            Updated = DateTime.Now;
        }

        public ZeroCalibrationResult(int offset, AutoZeroStatus autoZeroStatus, CalibrationStatus status)
        {
            Offset = offset;
            AutoZeroStatus = autoZeroStatus;
            Status = status;
            Updated = DateTime.Now;
        }

        /// <summary>
        /// The determined zero offset value.
        /// </summary>
        public int Offset { get; private set; }
        
        public AutoZeroStatus AutoZeroStatus { get; private set; }
        
        public DateTime Updated { get; private set; }

        public CalibrationStatus Status { get; private set; }
    }
}
