/*
 * Decodes the fitness machine feature read, an eight-byte bit field, into one replaying boolean
 * stream per capability. HandleAttributeReceived checks the length and then pushes every flag on
 * each read, so subscribers get the current answer even when nothing changed. Until the first
 * read, every stream reports false.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Read-only characteristic: values arrive only through HandleAttributeReceived, and nothing is
    /// written back to the device.
    /// </summary>
    public class FtmsFitnessMachineFeature : IReadCharacteristic
    {
        public byte[] Uuid => CharacteristicUuids.FitnessMachineFeature;

        public byte[] ServiceUuid => ServiceUuids.Ftms;

        /// <summary>
        /// Not optional, unlike the control point, whose IsOptional is true.
        /// </summary>
        public bool IsOptional => false;

        /// <summary>
        /// Each subject is a BehaviorSubject seeded with false. A subscriber joining before the
        /// first read gets false, and one joining later gets the latest read's value without
        /// waiting for another read.
        /// </summary>
        private readonly ISubject<bool> _isAverageSpeedSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isCadenceSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTotalDistanceSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isInclinationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isElevationGainSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isPaceSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isStepCountSupportedSubject = 
            new BehaviorSubject<bool>(false);

        /// <summary>
        /// Reporting of resistance level, set from bit 0x80 of byte 0. The separate resistance
        /// target-setting flag comes from byte 4.
        /// </summary>
        private readonly ISubject<bool> _isResistanceLevelSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isStrideCountSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isExpendedEnergySupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isHeartRateMeasurementSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isMetabolicEquivalentSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isElapsedTimeSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isRemainingTimeSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isPowerMeasurementSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isForceOnBeltAndPowerOutputSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isUserDataRetentionSupportedSubject = 
            new BehaviorSubject<bool>(false);

        /// <summary>
        /// From here on the flags come from bytes 4 to 6 and, by their names, describe targets or
        /// settings the machine accepts rather than data it reports.
        /// </summary>
        private readonly ISubject<bool> _isSpeedTargetSettingSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isInclinationTargetSettingSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isResistanceTargetSettingSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isPowerTargetSettingSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isHeartRateTargetSettingSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedExpendedEnergyConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedStepNumberConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedStrideNumberConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedDistanceConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedTrainingTimeConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedTimeInTwoHeartRateZonesConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedTimeInThreeHeartRateZonesConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedTimeInFiveHeartRateZonesConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isIndoorBikeSimulationParametersSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isWheelCircumferenceConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        /// <summary>
        /// Set from bit 0x80 of byte 5. StartSpindownCalibration on the control point does not
        /// consult it, so a caller who must not start an unsupported spin-down has to read this
        /// first.
        /// </summary>
        private readonly ISubject<bool> _isSpinDownControlSupportedSubject = 
            new BehaviorSubject<bool>(false);

        private readonly ISubject<bool> _isTargetedCadenceConfigurationSupportedSubject = 
            new BehaviorSubject<bool>(false);

        /// <summary>
        /// Each call republishes all 34 flags in byte order, on the calling thread. A
        /// BehaviorSubject emits even when a value is unchanged, so subscribers get repeated values
        /// on every read unless they filter them.
        /// </summary>
        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            // Any length other than eight throws before any subject is touched, so a short or long
            // read leaves every stream at its previous value.
            if (attribute.Value.Length != 8) throw new ArgumentException(nameof(attribute.Value));

            // Byte 0 maps its bits, from the lowest (0x01) to the highest (0x80), to eight
            // capabilities in declaration order. For example, 0x83 sets average speed, cadence and
            // resistance level true and the other five false.
            _isAverageSpeedSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x01));
            _isCadenceSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x02));
            _isTotalDistanceSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x04));
            _isInclinationSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x08));
            _isElevationGainSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x10));
            _isPaceSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x20));
            _isStepCountSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x40));
            _isResistanceLevelSupportedSubject.OnNext(attribute.Value[0].IsFlagSet(0x80));

            // Byte 1 follows the same low-to-high pattern for eight more capabilities.
            _isStrideCountSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x01));
            _isExpendedEnergySupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x02));
            _isHeartRateMeasurementSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x04));
            _isMetabolicEquivalentSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x08));
            _isElapsedTimeSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x10));
            _isRemainingTimeSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x20));
            _isPowerMeasurementSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x40));
            _isForceOnBeltAndPowerOutputSupportedSubject.OnNext(attribute.Value[1].IsFlagSet(0x80));

            // Only bit 0x01 of byte 2 is read; the other bits of byte 2 and all of byte 3 are
            // ignored, so setting them changes no stream.
            _isUserDataRetentionSupportedSubject.OnNext(attribute.Value[2].IsFlagSet(0x01));

            // Byte 4 maps its eight bits, from lowest to highest, to the target-setting and
            // configuration flags in declaration order.
            _isSpeedTargetSettingSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x01));
            _isInclinationTargetSettingSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x02));
            _isResistanceTargetSettingSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x04));
            _isPowerTargetSettingSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x08));
            _isHeartRateTargetSettingSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x10));
            _isTargetedExpendedEnergyConfigurationSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x20));
            _isTargetedStepNumberConfigurationSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x40));
            _isTargetedStrideNumberConfigurationSupportedSubject.OnNext(attribute.Value[4].IsFlagSet(0x80));

            // Example: a byte 5 of 0xA0 sets indoor bike simulation (0x20) and spin-down control
            // (0x80) true and the other six false.
            _isTargetedDistanceConfigurationSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x01));
            _isTargetedTrainingTimeConfigurationSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x02));
            _isTargetedTimeInTwoHeartRateZonesConfigurationSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x04));
            _isTargetedTimeInThreeHeartRateZonesConfigurationSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x08));
            _isTargetedTimeInFiveHeartRateZonesConfigurationSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x10));
            _isIndoorBikeSimulationParametersSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x20));
            _isWheelCircumferenceConfigurationSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x40));
            _isSpinDownControlSupportedSubject.OnNext(attribute.Value[5].IsFlagSet(0x80));

            // Only bit 0x01 of byte 6 is read, and byte 7 is never read, though the length check
            // still requires it.
            _isTargetedCadenceConfigurationSupportedSubject.OnNext(attribute.Value[6].IsFlagSet(0x01));
        }

        /// <summary>
        /// Empty: when the characteristic goes away, the streams keep their last values instead of
        /// going back to false, and no unavailable event is raised, unlike the control point.
        /// </summary>
        public void SetUnavailable()
        {
        }

        /// <summary>
        /// Exposed as IObservable&lt;bool&gt;, so callers can subscribe without being handed
        /// OnNext.
        /// </summary>
        public IObservable<bool> IsAverageSpeedSupported => _isAverageSpeedSupportedSubject;
        public IObservable<bool> IsCadenceSupported => _isCadenceSupportedSubject;
        public IObservable<bool> IsTotalDistanceSupported => _isTotalDistanceSupportedSubject;
        public IObservable<bool> IsInclinationSupported => _isInclinationSupportedSubject;
        public IObservable<bool> IsElevationGainSupported => _isElevationGainSupportedSubject;
        public IObservable<bool> IsPaceSupported => _isPaceSupportedSubject;
        public IObservable<bool> IsStepCountSupported => _isStepCountSupportedSubject;
        public IObservable<bool> IsResistanceLevelSupported => _isResistanceLevelSupportedSubject;
        public IObservable<bool> IsStrideCountSupported => _isStrideCountSupportedSubject;
        public IObservable<bool> IsExpendedEnergySupported => _isExpendedEnergySupportedSubject;
        public IObservable<bool> IsHeartRateMeasurementSupported => _isHeartRateMeasurementSupportedSubject;
        public IObservable<bool> IsMetabolicEquivalentSupported => _isMetabolicEquivalentSupportedSubject;
        public IObservable<bool> IsElapsedTimeSupported => _isElapsedTimeSupportedSubject;
        public IObservable<bool> IsRemainingTimeSupported => _isRemainingTimeSupportedSubject;
        public IObservable<bool> IsPowerMeasurementSupported => _isPowerMeasurementSupportedSubject;
        public IObservable<bool> IsForceOnBeltAndPowerOutputSupported => _isForceOnBeltAndPowerOutputSupportedSubject;
        public IObservable<bool> IsUserDataRetentionSupported => _isUserDataRetentionSupportedSubject;
        /// <summary>
        /// The control point's SetLoad and SetResistanceMode do not check the power or resistance
        /// target flags before writing, so callers read these streams themselves.
        /// </summary>
        public IObservable<bool> IsSpeedTargetSettingSupported => _isSpeedTargetSettingSupportedSubject;
        public IObservable<bool> IsInclinationTargetSettingSupported => _isInclinationTargetSettingSupportedSubject;
        public IObservable<bool> IsResistanceTargetSettingSupported => _isResistanceTargetSettingSupportedSubject;
        public IObservable<bool> IsPowerTargetSettingSupported => _isPowerTargetSettingSupportedSubject;
        public IObservable<bool> IsHeartRateTargetSettingSupported => _isHeartRateTargetSettingSupportedSubject;
        public IObservable<bool> IsTargetedExpendedEnergyConfigurationSupported => _isTargetedExpendedEnergyConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedStepNumberConfigurationSupported => _isTargetedStepNumberConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedStrideNumberConfigurationSupported => _isTargetedStrideNumberConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedDistanceConfigurationSupported => _isTargetedDistanceConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedTrainingTimeConfigurationSupported => _isTargetedTrainingTimeConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedTimeInTwoHeartRateZonesConfigurationSupported => _isTargetedTimeInTwoHeartRateZonesConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedTimeInThreeHeartRateZonesConfigurationSupported => _isTargetedTimeInThreeHeartRateZonesConfigurationSupportedSubject;
        public IObservable<bool> IsTargetedTimeInFiveHeartRateZonesConfigurationSupported => _isTargetedTimeInFiveHeartRateZonesConfigurationSupportedSubject;
        public IObservable<bool> IsIndoorBikeSimulationParametersSupported => _isIndoorBikeSimulationParametersSupportedSubject;
        public IObservable<bool> IsWheelCircumferenceConfigurationSupported => _isWheelCircumferenceConfigurationSupportedSubject;
        public IObservable<bool> IsSpinDownControlSupported => _isSpinDownControlSupportedSubject;
        /// <summary>
        /// The last stream, fed from bit 0x01 of byte 6, the only flag taken from that byte.
        /// </summary>
        public IObservable<bool> IsTargetedCadenceConfigurationSupported => _isTargetedCadenceConfigurationSupportedSubject;
    }
}
