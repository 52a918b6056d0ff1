/*
 * Calibration result with an Updated time, plus a generic form that adds a covariant Status.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ICalibrationResult
    {
        DateTime Updated { get; }
    }

    public interface ICalibrationResult<out TStatus> : ICalibrationResult
    {
        TStatus Status { get; }
    }
}
