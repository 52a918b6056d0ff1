/*
 * Decodes fitness machine status notifications from a Bluetooth characteristic and republishes
 * each decoded event or target value on its own reactive stream. HandleAttributeReceived validates
 * the payload and drops it if it matches the previously accepted payload byte for byte. It then
 * switches on the first byte to choose a subject and the offset of the value. Fixed-size numeric
 * fields go through shared helper methods that read at a given offset and push to the subject
 * passed in, while three payload kinds with their own layout have private handlers here. Every
 * subject is a BehaviorSubject, so a late subscriber at once gets the latest value, or the initial
 * false or null if nothing of that kind has arrived.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Serves as both a characteristic description (service, id, required flag) and a receiver of
    /// notification payloads.
    /// </summary>
    public class FtmsFitnessMachineStatus : INeedsNotifications, ICharacteristic
    {
        /// <summary>
        /// Possible values of the first payload byte; the switch in HandleAttributeReceived maps
        /// each one to a stream or to no action.
        /// </summary>
        private enum FitnessMachineStatusOpCode
        {
            Reset = 0x01,
            StoppedOrPausedByUser = 0x02,
            StoppedBySafetyKey = 0x03,
            StartedOrResumedByUser = 0x04,
            TargetSpeedChanged = 0x05,
            TargetInclineChanged = 0x06,
            TargetResistanceLevelChanged = 0x07,
            TargetPowerChanged = 0x08,
            TargetHeartRateChanged = 0x09,
            TargetedExpendedEnergyChanged = 0x0A,
            TargetedNumberOfStepsChanged = 0x0B,
            TargetedNumberOfStridesChanged = 0x0C,
            TargetedDistanceChanged = 0x0D,
            TargetedTrainingTimeChanged = 0x0E,
            TargetedTimeInTwoHeartRateZonesChanged = 0x0F,
            TargetedTimeInThreeHeartRateZonesChanged = 0x10,
            TargetedTimeInFiveHeartRateZonesChanged = 0x11,
            IndoorBikeSimulationParametersChanged = 0x12,
            WheelCircumferenceChanged = 0x13,
            SpinDownStatus = 0x14,
            TargetedCadenceChanged = 0x15,
            ControlPermissionLost = 0xFF
        }

        /// <summary>
        /// The last payload that passed validation, kept only to suppress exact repeats; it is
        /// replaced by reference each time a new payload is accepted.
        /// </summary>
        private byte[] _lastBytesReceived = new byte[8];

        public byte[] ServiceUuid => ServiceUuids.Ftms;
        public byte[] Uuid { get; } = CharacteristicUuids.FitnessMachineStatus;
        /// <summary>
        /// The characteristic is always reported as required.
        /// </summary>
        public bool IsOptional => false;

        /// <summary>
        /// Event-style subjects start at false and are only ever pushed true, so true means the
        /// event has happened at least once since construction; nothing here sets them back to
        /// false.
        /// </summary>
        private readonly ISubject<bool> _resetSubject = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Value subjects start at null, meaning no value of that kind has been received yet.
        /// </summary>
        private readonly ISubject<StopOrPauseProcedure?> _stoppedOrPausedByUserSubject = new BehaviorSubject<StopOrPauseProcedure?>(null);
        private readonly ISubject<bool> _stoppedBySafetyKeySubject = new BehaviorSubject<bool>(false);
        private readonly ISubject<bool> _startedOrResumedByUserSubject = new BehaviorSubject<bool>(false);
        private readonly ISubject<ushort?> _targetSpeedChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<short?> _targetInclineChangedSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<byte?> _targetResistanceLevelChangedSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<short?> _targetPowerChangedSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<byte?> _targetHeartRateChangedSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<ushort?> _targetedExpendedEnergyChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _targetedNumberOfStepsChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _targetedNumberOfStridesChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<uint?> _targetedDistanceChangedSubject = new BehaviorSubject<uint?>(null);
        private readonly ISubject<ushort?> _targetedTrainingTimeChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<short?> _simulatedWindSpeedSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<short?> _simulatedGradeSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<byte?> _simulatedCrrSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<byte?> _simulatedCwSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<ushort?> _wheelCircumferenceChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<SpinDownStatus?> _spinDownStatusSubject = new BehaviorSubject<SpinDownStatus?>(null);
        private readonly ISubject<ushort?> _targetCadenceChangedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<bool> _controlPermissionLostSubject = new BehaviorSubject<bool>(false);

        /// <summary>
        /// Checks run in this order so that Value[0] is only read once Value is known to be
        /// non-null and non-empty. An undefined opcode throws rather than being ignored. For
        /// example, a payload {0x05, lo, hi} passes every check, is not a repeat, is stored, and
        /// the bytes after the opcode go to the target speed stream.
        /// </summary>
        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }
            if (attribute.Value == null)
            {
                throw new ArgumentNullException(nameof(attribute.Value));
            }
            if (attribute.Value.Length < 1)
            {
                throw new ArgumentException(nameof(attribute.Value));
            }
            // Enum.IsDefined needs the boxed value's type to match the enum's underlying type,
            // which is int here because none is declared, so the byte is widened first; a boxed
            // byte would make it throw instead of returning false.
            if (!Enum.IsDefined(typeof(FitnessMachineStatusOpCode), (int)attribute.Value[0]))
            {
                throw new ArgumentException(nameof(attribute.Value));
            }
            // The comparison runs after validation, so an invalid payload never becomes the
            // reference. Two identical Reset payloads in a row emit only once, but a Reset that
            // follows any different payload emits again.
            if (attribute.Value.SequenceEqual(_lastBytesReceived))
            {
                return;
            }

            // Stored before dispatch, so a payload that a handler below rejects, for example one
            // too short for its opcode, still becomes the last received payload.
            _lastBytesReceived = attribute.Value;
            var opCode = (FitnessMachineStatusOpCode)attribute.Value[0];
            switch (opCode)
            {
                case FitnessMachineStatusOpCode.Reset:
                    {
                        _resetSubject.OnNext(true);
                        break;
                    }
                case FitnessMachineStatusOpCode.StoppedOrPausedByUser:
                    {
                        HandleStopOrPauseProcedure(attribute.Value);
                        break;
                    }
                case FitnessMachineStatusOpCode.StoppedBySafetyKey:
                    {
                        _stoppedBySafetyKeySubject.OnNext(true);
                        break;
                    }
                case FitnessMachineStatusOpCode.StartedOrResumedByUser:
                    {
                        _startedOrResumedByUserSubject.OnNext(true);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetSpeedChanged:
                    {
                        // Offset 1 skips the opcode byte; each single-value field starts right
                        // after it.
                        this.HandleUshortAttributeValue(attribute.Value, 1, _targetSpeedChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetInclineChanged:
                    {
                        this.HandleShortAttributeValue(attribute.Value, 1, _targetInclineChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetResistanceLevelChanged:
                    {
                        this.HandleByteAttributeValue(attribute.Value, 1, _targetResistanceLevelChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetPowerChanged:
                    {
                        this.HandleShortAttributeValue(attribute.Value, 1, _targetPowerChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetHeartRateChanged:
                    {
                        this.HandleByteAttributeValue(attribute.Value, 1, _targetHeartRateChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetedExpendedEnergyChanged:
                    {
                        this.HandleUshortAttributeValue(attribute.Value, 1, _targetedExpendedEnergyChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetedNumberOfStepsChanged:
                    {
                        this.HandleUshortAttributeValue(attribute.Value, 1, _targetedNumberOfStepsChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetedNumberOfStridesChanged:
                    {
                        this.HandleUshortAttributeValue(attribute.Value, 1, _targetedNumberOfStridesChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetedDistanceChanged:
                    {
                        // Distance uses the three-byte reader and feeds a uint subject, because a
                        // ushort cannot hold 24 bits.
                        this.HandleUint24AttributeValue(attribute.Value, 1, _targetedDistanceChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetedTrainingTimeChanged:
                    {
                        this.HandleUshortAttributeValue(attribute.Value, 1, _targetedTrainingTimeChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.IndoorBikeSimulationParametersChanged:
                    {
                        HandleIndoorBikeSimulationParametersChanged(attribute.Value);
                        break;
                    }
                case FitnessMachineStatusOpCode.WheelCircumferenceChanged:
                    {
                        this.HandleUshortAttributeValue(attribute.Value, 1, _wheelCircumferenceChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.SpinDownStatus:
                    {
                        HandleSpinDownStatus(attribute.Value);
                        break;
                    }
                case FitnessMachineStatusOpCode.TargetedCadenceChanged:
                    {
                        this.HandleUshortAttributeValue(attribute.Value, 1, _targetCadenceChangedSubject);
                        break;
                    }
                case FitnessMachineStatusOpCode.ControlPermissionLost:
                    {
                        _controlPermissionLostSubject.OnNext(true);
                        break;
                    }
                // These opcodes pass validation and are recorded as last received, but nothing is
                // published for them. Default catches nothing else, since every defined opcode has
                // a case and undefined ones have already thrown.
                case FitnessMachineStatusOpCode.TargetedTimeInTwoHeartRateZonesChanged:
                case FitnessMachineStatusOpCode.TargetedTimeInThreeHeartRateZonesChanged:
                case FitnessMachineStatusOpCode.TargetedTimeInFiveHeartRateZonesChanged:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Does nothing: every subject keeps its last value, and subscribers receive no completion
        /// or reset.
        /// </summary>
        public void SetUnavailable()
        {
        }

        /// <summary>
        /// Each property returns its subject typed as IObservable, so callers get the subscribe
        /// side through the property type.
        /// </summary>
        public IObservable<bool> ResetUpdated => _resetSubject;
        public IObservable<StopOrPauseProcedure?> StoppedOrPausedByUserUpdated => _stoppedOrPausedByUserSubject;
        public IObservable<bool> StoppedBySafetyKeyUpdated => _stoppedBySafetyKeySubject;
        public IObservable<bool> StartedOrResumedByUserUpdated => _startedOrResumedByUserSubject;
        public IObservable<ushort?> TargetSpeedChanged => _targetSpeedChangedSubject;
        public IObservable<short?> TargetInclineChanged => _targetInclineChangedSubject;
        public IObservable<byte?> TargetResistanceLevelChanged => _targetResistanceLevelChangedSubject;
        public IObservable<short?> TargetPowerChanged => _targetPowerChangedSubject;
        public IObservable<byte?> TargetHeartRateChanged => _targetHeartRateChangedSubject;
        public IObservable<ushort?> TargetedExpendedEnergyChanged => _targetedExpendedEnergyChangedSubject;
        public IObservable<ushort?> TargetedNumberOfStepsChanged => _targetedNumberOfStepsChangedSubject;
        public IObservable<ushort?> TargetedNumberOfStridesChanged => _targetedNumberOfStridesChangedSubject;
        public IObservable<uint?> TargetedDistanceChanged => _targetedDistanceChangedSubject;
        public IObservable<ushort?> TargetedTrainingTimeChanged => _targetedTrainingTimeChangedSubject;
        public IObservable<short?> SimulatedWindSpeedChanged => _simulatedWindSpeedSubject;
        public IObservable<short?> SimulatedGradeChanged => _simulatedGradeSubject;
        public IObservable<byte?> SimulatedCrrChanged => _simulatedCrrSubject;
        public IObservable<byte?> SimulatedCwChanged => _simulatedCwSubject;
        public IObservable<ushort?> WheelCircumferenceChanged => _wheelCircumferenceChangedSubject;
        public IObservable<SpinDownStatus?> SpinDownStatusUpdated => _spinDownStatusSubject;
        public IObservable<ushort?> TargetCadenceChanged => _targetCadenceChangedSubject;
        public IObservable<bool> ControlPermissionLost => _controlPermissionLostSubject;

        /// <summary>
        /// Layout is byte 0 opcode and byte 1 procedure code; any further bytes are ignored. A
        /// payload that is too short or has an undefined code throws before anything is pushed.
        /// </summary>
        private void HandleStopOrPauseProcedure(byte[] attribute)
        {
            if (attribute.Length < 2)
            {
                throw new ArgumentException(nameof(attribute));
            }
            if (!Enum.IsDefined(typeof(StopOrPauseProcedure), (int)attribute[1]))
            {
                throw new ArgumentException(nameof(attribute));
            }
            var stopOrPauseReason = (StopOrPauseProcedure)attribute[1];
            _stoppedOrPausedByUserSubject.OnNext(stopOrPauseReason);
        }

        /// <summary>
        /// Needs at least 7 bytes: opcode at 0, two-byte wind speed at 1–2, two-byte grade at 3–4,
        /// and one byte each at 5 and 6. Checking the length first means a short payload throws
        /// before any of the four streams is updated. The pushes happen in this order, so a wind
        /// speed subscriber runs before grade is updated.
        /// </summary>
        private void HandleIndoorBikeSimulationParametersChanged(byte[] attribute)
        {
            if (attribute.Length < 7)
            {
                throw new ArgumentException(nameof(attribute));
            }

            this.HandleShortAttributeValue(attribute, 1, _simulatedWindSpeedSubject);
            this.HandleShortAttributeValue(attribute, 3, _simulatedGradeSubject);
            this.HandleByteAttributeValue(attribute, 5, _simulatedCrrSubject);
            this.HandleByteAttributeValue(attribute, 6, _simulatedCwSubject);
        }

        /// <summary>
        /// Same shape as the stop or pause handler: byte 1 must be a defined SpinDownStatus value
        /// or the payload throws, and only then is the status pushed.
        /// </summary>
        private void HandleSpinDownStatus(byte[] attribute)
        {
            if (attribute.Length < 2)
            {
                throw new ArgumentException(nameof(attribute));
            }
            if (!Enum.IsDefined(typeof(SpinDownStatus), (int)attribute[1]))
            {
                throw new ArgumentException(nameof(attribute));
            }
            var spinDownStatus = (SpinDownStatus)attribute[1];
            _spinDownStatusSubject.OnNext(spinDownStatus);
        }
    }
}
