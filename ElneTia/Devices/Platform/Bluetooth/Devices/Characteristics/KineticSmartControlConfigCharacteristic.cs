/*
 * Watches the SmartControl configuration characteristic for calibration progress. Payloads are
 * decoded without the SystemId, but the handler still returns early until SystemId is set.
 * Calibration-ready is raised when the state becomes ReleaseFlywheelForSpindown while the previous
 * state was outside the spindown set. A spindown result marked Success is raised for each
 * notification whose state is ImuDataCollection.
 */
using System;
using System.Linq;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class KineticSmartControlConfigCharacteristic : KineticCharacteristic
    {
        /// <summary>
        /// When the previous state is one of these, reaching ReleaseFlywheelForSpindown does not
        /// raise calibration-ready again.
        /// </summary>
        private readonly Kinetic.SmartControl.CalibrationState[] _spindownSensorStates =
        {
            Kinetic.SmartControl.CalibrationState.ImuStationaryCheck,
            Kinetic.SmartControl.CalibrationState.ImuWarmup,
            Kinetic.SmartControl.CalibrationState.ImuSpindown,
            Kinetic.SmartControl.CalibrationState.SpindownResult,
        };

        private Kinetic.SmartControl.CalibrationState _lastState = Kinetic.SmartControl.CalibrationState.StartState;

        public override byte[] Uuid => new byte[] { 0xE9, 0x41, 0x02, 0x02, 0xB4, 0x34, 0x44, 0x6B, 0xB5, 0xCC, 0x36, 0x59, 0x2F, 0xC4, 0xC7, 0x24 }.Reverse().ToArray();
        public override byte[] ServiceUuid => ServiceUuids.KineticSmartControl;

        public override void HandleAttributeReceived(IAttribute attribute)
        {
            if (SystemId == null) return;
            try
            {
                var data = Kinetic.SmartControl.ProcessConfigData(attribute.Value);
                if (data.calibrationState == Kinetic.SmartControl.CalibrationState.ReleaseFlywheelForSpindown
                    && !_spindownSensorStates.Contains(_lastState))
                {
                    IsCalibrationReadySubject.OnNext(true);
                }
                else if (data.calibrationState == Kinetic.SmartControl.CalibrationState.ImuDataCollection)
                {
                    // Fires on every notification in this state, not only on entry, so a run of
                    // ImuDataCollection payloads gives a result for each one.
                    SpindownResultSubject.OnNext(new KineticSpindownResult(
                        (float)data.spindownTime, 
                        KineticSpindownStatus.Success));
                }

                _lastState = data.calibrationState;
            }
            catch (Exception)
            {
            }
        }
    }
}
