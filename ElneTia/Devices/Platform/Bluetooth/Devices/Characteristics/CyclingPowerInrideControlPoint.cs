/*
 * Adds configuration and spindown handling on top of the Wahoo control point. SetKurtConfig either
 * writes the spindown parameters at once or starts a chain of writes in which each device reply
 * triggers the next: moment of inertia, then drive circumference, then drag parameters, then
 * spindown parameters. The flywheel and spindown flags stored by SetKurtConfig choose the values
 * used at the later steps, so they must be in place before the replies arrive. Spindown results
 * are timed, rounded and graded against flywheel-specific bounds, then pushed to
 * SpindownResultResult.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class CyclingPowerInrideControlPoint : CyclingPowerWahooControlPoint
    {
        private readonly ISubject<IKineticSpindownResult> _spindownResultSubject = new Subject<IKineticSpindownResult>();
        public IObservable<IKineticSpindownResult> SpindownResultResult => _spindownResultSubject;

        private bool HasProFlywheel { get; set; }

        private const float DriveCircumference = 2.032f;
        private const float MomentOfInertia = 4.0f;
        private const byte DriveRatio = 12;
        private static readonly float[] ProFlywheelDragParams = { -0.201f, 104.97f };
        private static readonly float[] StandardDragParams = { -1.398f, 236.2f };

        /// <summary>
        /// Array order matches the KurtSetSpindownParams arguments after the ready period: start
        /// period, end period, debounce threshold.
        /// </summary>
        private static readonly ushort[] ProFlywheelSpindownParams = { 655, 950, 2440 };
        private static readonly ushort[] StandardSpindownParams = { 655, 950, 8430 };

        /// <summary>
        /// Ready period sent with the spindown parameters: 602 when spindown is enabled, 100 when
        /// it is not.
        /// </summary>
        private const ushort SpindownOffPeriod = 100;
        private const ushort SpindownOnPeriod = 602;

        private bool _hasFlywheel;
        private bool _spindownEnabled;

        public void SetKurtConfig(bool proFlywheel, bool enableSpindown)
        {
            _hasFlywheel = proFlywheel;
            HasProFlywheel = proFlywheel;
            _spindownEnabled = enableSpindown;
            // With spindown enabled only the spindown parameters are written; the reply to them
            // ends handling, so inertia, circumference and drag are not sent.
            if (enableSpindown)
            {
                if (proFlywheel)
                    KurtSetSpindownParams(SpindownOnPeriod, ProFlywheelSpindownParams[0], ProFlywheelSpindownParams[1], ProFlywheelSpindownParams[2]);
                else
                    KurtSetSpindownParams(SpindownOnPeriod, StandardSpindownParams[0], StandardSpindownParams[1], StandardSpindownParams[2]);
            }
            else
            {
                // Starts the reply-driven chain, which ends with spindown parameters carrying the
                // off period as long as _spindownEnabled stays false.
                KurtSetMomentOfInertia(MomentOfInertia);
            }
        }

        // 1mm resolution, meters
        private void KurtSetDriveCircumference(float circumferenceInMeters, byte driveRatio)
        {
            // Metres are scaled to whole millimetres by truncation and sent low byte first,
            // followed by the drive ratio byte.
            var circumferenceMillimeters = (ushort)(circumferenceInMeters * 1000);
            var buffer = new[]
            {
                (byte)WahooControlPointOpCodes.KurtSetDriveCircumference,
                (byte)circumferenceMillimeters, (byte)(circumferenceMillimeters >> 8),
                driveRatio
            };
            WriteToControlPoint(buffer, 0, 1);
        }

        private void KurtSetSpindownParams(ushort readyPeriod, ushort startPeriod, ushort endPeriod, ushort debounceThreshold)
        {
            var buffer = new[]
            {
                (byte)WahooControlPointOpCodes.KurtSetSpindownParams,
                (byte)readyPeriod, (byte)(readyPeriod >> 8),
                (byte)startPeriod, (byte)(startPeriod >> 8),
                (byte)endPeriod, (byte)(endPeriod >> 8),
                (byte)debounceThreshold, (byte)(debounceThreshold >> 8)
            };
            WriteToControlPoint(buffer, 0, 1);
        }

        private void KurtSetDragParams(float offsetSlope, float yIntercept)
        {
            // Both values are scaled by 1000, truncated, and sent as four bytes each, low byte
            // first; the slope may be negative and goes out in two's complement.
            var offsetSlopeScaled = (long)(offsetSlope * 1000);
            var yInterceptScaled = (ulong)(yIntercept * 1000);

            var buffer = new[]
            {
                (byte)WahooControlPointOpCodes.KurtSetDragParams,
                (byte)offsetSlopeScaled, (byte)(offsetSlopeScaled >> 8), (byte)(offsetSlopeScaled >> 16), (byte)(offsetSlopeScaled >> 24),
                (byte)yInterceptScaled, (byte)(yInterceptScaled >> 8), (byte)(yInterceptScaled >> 16), (byte)(yInterceptScaled >> 24)
            };
            WriteToControlPoint(buffer, 0, 1);
        }

        private void KurtSetMomentOfInertia(float momentOfInertia)
        {
            // Scaled by 100: the 4.0 used here becomes 400, sent as 0x90, 0x01.
            var momentOfInertiaScaled = (ushort)(momentOfInertia * 100);
            var buffer = new[]
            {
                (byte)WahooControlPointOpCodes.KurtSetMomentOfInertia,
                (byte)momentOfInertiaScaled, (byte)(momentOfInertiaScaled >> 8)
            };
            WriteToControlPoint(buffer, 0, 1);
        }

        public override void HandleAttributeReceived(IAttribute e)
        {
            var opCode = (WahooControlPointOpCodes)e.Value[0];
            switch (opCode)
            {
                // Reserved02 in byte 0 marks a reply whose byte 1 carries the opcode of an earlier
                // write; each reply below sends the next configuration step.
                case WahooControlPointOpCodes.Reserved02:
                    opCode = (WahooControlPointOpCodes)e.Value[1];
                    switch (opCode)
                    {
                        // Replies to a calibration read or to spindown parameters send nothing
                        // further.
                        case WahooControlPointOpCodes.ReadCalibration:
                        case WahooControlPointOpCodes.KurtSetSpindownParams:
                            break;
                        case WahooControlPointOpCodes.KurtSetMomentOfInertia:
                            KurtSetDriveCircumference(DriveCircumference, DriveRatio);
                            break;
                        case WahooControlPointOpCodes.KurtSetDriveCircumference:
                            if (_hasFlywheel)
                                KurtSetDragParams(ProFlywheelDragParams[0], ProFlywheelDragParams[1]);
                            else
                                KurtSetDragParams(StandardDragParams[0], StandardDragParams[1]);
                            break;
                        case WahooControlPointOpCodes.KurtSetDragParams:
                            if (_hasFlywheel)
                                KurtSetSpindownParams(_spindownEnabled ? SpindownOnPeriod : SpindownOffPeriod, ProFlywheelSpindownParams[0], ProFlywheelSpindownParams[1], ProFlywheelSpindownParams[2]);
                            else
                                KurtSetSpindownParams(_spindownEnabled ? SpindownOnPeriod : SpindownOffPeriod, StandardSpindownParams[0], StandardSpindownParams[1], StandardSpindownParams[2]);
                            break;
                    }
                    break;
                case WahooControlPointOpCodes.KurtSpindownResult:
                    var index = 1;
                    // Bytes from index 1 are read as a 16-bit count, divided by 1000 and rounded
                    // to two decimals: 1850 becomes 1.85 s.
                    var spindownSeconds = (float)Math.Round(Helper.ToUInt16(e.Value, ref index) / 1000f, 2);
                    // Success bounds are inclusive: 1.6 to 2.2 s for the standard flywheel and 5.0
                    // to 7.0 s for the pro one, so 1.85 s is Success on the standard flywheel but
                    // TooFast on the pro.
                    if ((!HasProFlywheel && spindownSeconds > 2.2f) || (HasProFlywheel && spindownSeconds > 7.0f))
                        _spindownResultSubject.OnNext(new KineticSpindownResult(spindownSeconds, KineticSpindownStatus.TooSlow));
                    else if ((!HasProFlywheel && spindownSeconds < 1.6f) || (HasProFlywheel && spindownSeconds < 5.0f))
                        _spindownResultSubject.OnNext(new KineticSpindownResult(spindownSeconds, KineticSpindownStatus.TooFast));
                    else
                        _spindownResultSubject.OnNext(new KineticSpindownResult(spindownSeconds, KineticSpindownStatus.Success));
                    break;
            }
        }
    }
}
