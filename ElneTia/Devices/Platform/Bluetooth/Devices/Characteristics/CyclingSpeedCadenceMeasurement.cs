using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.Platform.ANT.LegacyPages;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// CSC Measurement (0x2A5B): flags, then wheel revolutions (32-bit) and event time, then crank
    /// revolutions and event time, each present by its flag; both times count 1/1024 s.
    /// </summary>
    public class CyclingSpeedCadenceMeasurement : INeedsNotifications
    {
        private const byte WheelRevolutionDataPresent = 0x01;
        private const byte CrankRevolutionDataPresent = 0x02;

        private readonly RotationData _wheelData = new RotationData();
        private readonly RotationData _crankData = new RotationData();
        private readonly ISubject<double?> _speedUpdatedSubject = new Subject<double?>();
        private readonly ISubject<int?> _cadenceUpdatedSubject = new Subject<int?>();

        public CyclingSpeedCadenceMeasurement(double wheelCircumference)
        {
            WheelCircumference = wheelCircumference;
        }

        /// <summary>
        /// In millimetres, as CalculateSpeed takes it.
        /// </summary>
        public double WheelCircumference { get; set; }

        public IObservable<double?> SpeedUpdated => _speedUpdatedSubject;
        public IObservable<int?> CadenceUpdated => _cadenceUpdatedSubject;

        public byte[] Uuid => CharacteristicUuids.CyclingSpeedAndCadenceMeasurement;
        public byte[] ServiceUuid => ServiceUuids.CyclingSpeedCadence;
        public virtual bool IsOptional => false;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            var value = attribute.Value;
            var index = 1;

            if ((value[0] & WheelRevolutionDataPresent) != 0)
            {
                // Only the low 16 bits of the revolutions are kept; they roll over like the
                // counter RotationData expects.
                var revolutions = Helper.ToUInt32(value, ref index);
                var wheelRpm = _wheelData.CalculateRpm(DateTimeOffset.UtcNow, Helper.ToUInt16(value, ref index), (int)(revolutions & 0xFFFF));
                _speedUpdatedSubject.OnNext(wheelRpm?.CalculateSpeed(WheelCircumference));
            }

            if ((value[0] & CrankRevolutionDataPresent) != 0)
            {
                var crankRevolutions = Helper.ToUInt16(value, ref index);
                _cadenceUpdatedSubject.OnNext(_crankData.CalculateRpm(DateTimeOffset.UtcNow, Helper.ToUInt16(value, ref index), crankRevolutions));
            }
        }

        public virtual void SetUnavailable()
        {
        }
    }
}
