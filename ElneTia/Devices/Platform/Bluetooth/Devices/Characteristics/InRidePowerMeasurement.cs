/*
 * Turns each InRide power notification into speed, cadence and power updates, and tracks the
 * sensor state between notifications to detect calibration steps. Each payload is decoded by
 * Kinetic.InRide.ProcessPowerData with the SystemId, so nothing is processed until SystemId has
 * been set. Keeping the previous state in _lastState lets the handler react to transitions rather
 * than to single states. Calibration-ready is raised on entry into the spindown states. A spindown
 * result is raised when the state goes back from SpindownResult to StartState.
 */
using System;
using System.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class InRidePowerMeasurement : KineticCharacteristic
    {
        /// <summary>
        /// States that count as being in a spindown; moving from any state outside this set into
        /// one inside it raises calibration-ready once per entry.
        /// </summary>
        private readonly Kinetic.InRide.SensorState[] _spindownSensorStates =
        {
            Kinetic.InRide.SensorState.ImuStationaryCheck,
            Kinetic.InRide.SensorState.ImuWarmup,
            Kinetic.InRide.SensorState.ImuSpindown,
            Kinetic.InRide.SensorState.SpindownResult,
        };

        private Kinetic.InRide.SensorState _lastState = Kinetic.InRide.SensorState.StartState;

        /// <summary>
        /// Reversed on every read, so each caller gets a new array holding the written bytes in
        /// opposite order.
        /// </summary>
        public override byte[] Uuid => new byte[] { 0xE9, 0x41, 0x01, 0x01, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24 }.Reverse().ToArray();
        public override byte[] ServiceUuid => ServiceUuids.KineticInRide;
        
        public override void HandleAttributeReceived(IAttribute attribute)
        {
            if (SystemId == null) return;
            try
            {
                var data = Kinetic.InRide.ProcessPowerData(attribute.Value, SystemId);

                SpeedUpdatedSubject.OnNext(data.speedKPH);
                // Math.Round uses banker's rounding by default, so 88.5 rpm becomes 88 and 89.5
                // becomes 90.
                CadenceUpdatedSubject.OnNext((int)Math.Round(data.cadenceRPM));
                PowerUpdatedSubject.OnNext(data.power);

                if (_spindownSensorStates.Contains(data.state) && !_spindownSensorStates.Contains(_lastState))
                {
                    IsCalibrationReadySubject.OnNext(true);
                }

                if (data.state == Kinetic.InRide.SensorState.StartState &&
                    _lastState == Kinetic.InRide.SensorState.SpindownResult)
                {
                    // Status starts as Success, and any calibration result not matched by the
                    // checks below leaves it that way.
                    var spindownResult = new KineticSpindownResult((float)data.spindownTime, KineticSpindownStatus.Success);

                    if (data.calibrationResult == Kinetic.InRide.SensorCalibrationResult.PassCalibration)
                    {
                        spindownResult.Status = KineticSpindownStatus.Success;
                    }

                    if (data.calibrationResult == Kinetic.InRide.SensorCalibrationResult.Fail_Too_Short)
                    {
                        spindownResult.Status = KineticSpindownStatus.TooFast;
                    }

                    if (data.calibrationResult == Kinetic.InRide.SensorCalibrationResult.Fail_Too_Long)
                    {
                        spindownResult.Status = KineticSpindownStatus.TooSlow;
                    }

                    if (data.calibrationResult == Kinetic.InRide.SensorCalibrationResult.Fail_Middle_Sensor)
                    {
                        spindownResult.Status = KineticSpindownStatus.Middle;
                    }

                    SpindownResultSubject.OnNext(spindownResult);
                }

                // Reached only after a successful decode; a payload that throws leaves _lastState
                // unchanged, so the next transition is judged against the last good state.
                _lastState = data.state;
            }
            catch (Exception)
            {
            }
        }
    }
}
