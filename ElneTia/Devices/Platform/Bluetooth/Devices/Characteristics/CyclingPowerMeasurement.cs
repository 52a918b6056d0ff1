using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.Platform.ANT.LegacyPages;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Cycling Power Measurement (0x2A63): flags, instantaneous power, then the optional fields in
    /// flag order. Wheel and crank counters go through RotationData, which handles their roll-over.
    /// </summary>
    public class CyclingPowerMeasurement : INeedsNotifications
    {
        private const ushort PedalPowerBalancePresent = 0x01;
        private const ushort AccumulatedTorquePresent = 0x04;
        private const ushort WheelRevolutionDataPresent = 0x10;
        private const ushort CrankRevolutionDataPresent = 0x20;

        private readonly RotationData _wheelData = new RotationData();
        private readonly RotationData _crankData = new RotationData();

        private readonly ISubject<int?> _powerUpdatedSubject = new Subject<int?>();
        private readonly ISubject<double?> _speedUpdatedSubject = new Subject<double?>();
        private readonly ISubject<int?> _cadenceUpdatedSubject = new Subject<int?>();

        /// <summary>
        /// The flag is true only for the "Misuro B+"; the decoding is the same for every device.
        /// </summary>
        public CyclingPowerMeasurement(double wheelCircumference, bool isMisuro = false)
        {
            WheelCircumference = wheelCircumference;
        }

        /// <summary>
        /// In millimetres, as CalculateSpeed takes it.
        /// </summary>
        public double WheelCircumference { get; set; }

        public IObservable<int?> PowerUpdated => _powerUpdatedSubject;
        public IObservable<double?> SpeedUpdated => _speedUpdatedSubject;
        public IObservable<int?> CadenceUpdated => _cadenceUpdatedSubject;

        public byte[] Uuid => CharacteristicUuids.CyclingPowerMeasurement;
        public byte[] ServiceUuid => ServiceUuids.CyclingPower;
        public virtual bool IsOptional => false;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            var value = attribute.Value;
            var index = 0;
            var flags = Helper.ToUInt16(value, ref index);
            _powerUpdatedSubject.OnNext(Helper.ToInt16(value, ref index));

            if ((flags & PedalPowerBalancePresent) != 0) index += 1;
            if ((flags & AccumulatedTorquePresent) != 0) index += 2;

            if ((flags & WheelRevolutionDataPresent) != 0)
            {
                var revolutions = Helper.ToUInt32(value, ref index);
                // The wheel event time counts 1/2048 s; RotationData counts 1/1024 s, so the
                // revolutions are doubled (their low 16 bits roll over like its counter).
                var wheelTime = Helper.ToUInt16(value, ref index);
                var wheelRpm = _wheelData.CalculateRpm(DateTimeOffset.UtcNow, wheelTime, (int)((revolutions * 2) & 0xFFFF));
                _speedUpdatedSubject.OnNext(wheelRpm?.CalculateSpeed(WheelCircumference));
            }

            if ((flags & CrankRevolutionDataPresent) != 0)
            {
                var crankRevolutions = Helper.ToUInt16(value, ref index);
                var crankTime = Helper.ToUInt16(value, ref index);
                _cadenceUpdatedSubject.OnNext(_crankData.CalculateRpm(DateTimeOffset.UtcNow, crankTime, crankRevolutions));
            }
        }

        public virtual void SetUnavailable()
        {
        }
    }
}
