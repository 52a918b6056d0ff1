/*
 * Exception with a fixed message and no constructor that takes a message or an inner exception.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    using System;

    internal class CalibrationRequestFailedException : Exception
    {
        public override string Message { get; } = "Calibration request failed.";
    }
}
