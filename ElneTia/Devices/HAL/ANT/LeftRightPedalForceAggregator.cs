/*
 * Combines the latest left-foot and right-foot pedal force angle readings into one summary and
 * pushes it to a callback. Each NotifyPedalForceAngle call replaces that foot's stored reading and
 * at once emits a fresh summary. NotifyReset forgets both feet and emits null. Each of the four
 * angles is a circular average of the two feet's binary-radian values, converted to degrees.
 */
using System;
using ElneTia.Devices.Client;

namespace ElneTia.Devices.HAL.ANT
{
    /// <summary>
    ///     This class is used for aggregating two PedalForceAngleSummary objects into a
    ///     single (representative) summary.
    /// </summary>
    public class LeftRightPedalForceAggregator
    {
        /// <summary>
        /// Invoked synchronously on every notify and reset. It receives null when no foot reading
        /// is stored.
        /// </summary>
        private readonly Action<PedalForceAngleSummary> _callback;

        private PedalForceAnglePageContent? _lastLeftFoot;

        private PedalForceAnglePageContent? _lastRightFoot;

        public LeftRightPedalForceAggregator(Action<PedalForceAngleSummary> callback)
        {
            _callback = callback;
        }

        public void NotifyPedalForceAngle(PedalForceAnglePageContent value)
        {
            if (value.IsLeftFoot)
                _lastLeftFoot = value;
            else
                _lastRightFoot = value;

            // Emits even when only one foot has ever reported.
            _callback(GetCurrentAngleForceSummary());
        }

        public void NotifyReset()
        {
            _lastLeftFoot = null;
            _lastRightFoot = null;
            // Both readings are now null, so the callback receives null.
            _callback(GetCurrentAngleForceSummary());
        }

        private PedalForceAngleSummary? GetCurrentAngleForceSummary()
        {
            if (_lastLeftFoot == null && _lastRightFoot == null)
                return null;

            // With one foot missing, the other foot's reading is used for both sides of every
            // average. Torque is not carried into the summary.
            var leftFoot = _lastLeftFoot ?? _lastRightFoot;
            var rightFoot = _lastRightFoot ?? _lastLeftFoot;
            return new PedalForceAngleSummary
            {
                StartAngleDegrees = PedalForceAngleSummary.CircularAverageBinaryRadiansToDegrees(leftFoot!.StartAngleInBinaryRadians
                                                                                               , rightFoot!.StartAngleInBinaryRadians),
                StartPeakAngleDegrees = PedalForceAngleSummary.CircularAverageBinaryRadiansToDegrees(
                                                                                                     leftFoot.StartPeakAngleInBinaryRadians
                                                                                                   , rightFoot.StartPeakAngleInBinaryRadians),
                EndPeakAngleDegrees = PedalForceAngleSummary.CircularAverageBinaryRadiansToDegrees(
                                                                                                   leftFoot.EndPeakAngleInBinaryRadians
                                                                                                 , rightFoot.EndPeakAngleInBinaryRadians),
                EndAngleDegrees =
                    PedalForceAngleSummary.CircularAverageBinaryRadiansToDegrees(leftFoot.EndAngleInBinaryRadians, rightFoot.EndAngleInBinaryRadians),
            };
        }
    }
}
