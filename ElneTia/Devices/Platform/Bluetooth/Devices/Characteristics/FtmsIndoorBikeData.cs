/*
 * Decodes indoor-bike data notifications into one observable per measurement.
 * HandleAttributeReceived reads the two flag bytes, builds an ordered list of the fields present,
 * then walks the payload from offset 2. For each field, ParseField publishes the value and
 * GetFieldSize moves the offset forward. ParseField passes the raw bytes to the
 * ICharacteristicExtensions helpers, which push the decoded integer into the matching subject.
 * Each subject is a BehaviorSubject seeded with null, so a subscriber at once gets the latest
 * value, or null if none has arrived yet. A field missing from a packet keeps its previous value,
 * and all values are raw integers with no unit scaling.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class FtmsIndoorBikeData : INeedsNotifications
    {
        /// <summary>
        /// The flag checks add fields in this order and the payload is read in the same order. Each
        /// field's offset is therefore the sum of the sizes of the present fields before it, plus
        /// 2.
        /// </summary>
        private enum IndoorBikeDataField
        {
            InstantaneousSpeed = 0,
            AverageSpeed,
            InstantaneousCadence,
            AverageCadence,
            TotalDistance,
            ResistanceLevel,
            InstantaneousPower,
            AveragePower,
            ExpendedEnergy,
            HeartRate,
            MetabolicEquivalent,
            ElapsedTime,
            RemainingTime
        }

        /// <summary>
        /// Starting at null means a subscriber sees null until the first packet that carries this
        /// field.
        /// </summary>
        private readonly ISubject<ushort?> _instantSpeedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _averageSpeedSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _instantCadenceSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _averageCadenceSubject = new BehaviorSubject<ushort?>(null);
        /// <summary>
        /// Distance takes 3 bytes on the wire and is widened to uint when decoded.
        /// </summary>
        private readonly ISubject<uint?> _totalDistanceSubject = new BehaviorSubject<uint?>(null);
        /// <summary>
        /// Resistance and both power values are signed 16-bit, unlike the unsigned speed and
        /// cadence values.
        /// </summary>
        private readonly ISubject<short?> _resistanceLevelSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<short?> _instantPowerSubject = new BehaviorSubject<short?>(null);
        private readonly ISubject<short?> _averagePowerSubject = new BehaviorSubject<short?>(null);

        // expended energy
        private readonly ISubject<ushort?> _totalEnergySubject = new BehaviorSubject<ushort?>(null);
        /// <summary>
        /// Energy per hour and energy per minute are not separate fields. They sit inside the
        /// 5-byte ExpendedEnergy block, at offsets +2 and +4 from the total.
        /// </summary>
        private readonly ISubject<ushort?> _energyPerHourSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<byte?> _energyPerMinuteSubject = new BehaviorSubject<byte?>(null);
        
        private readonly ISubject<byte?> _heartRateSubject = new BehaviorSubject<byte?>(null);
        private readonly ISubject<byte?> _metabolicEquivalentSubject = new BehaviorSubject<byte?>(null);

        private readonly ISubject<ushort?> _elapsedTimeSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _remainingTimeSubject = new BehaviorSubject<ushort?>(null);
        
        public FtmsIndoorBikeData(double wheelCircumference)
        {
            WheelCircumference = wheelCircumference;
        }

        public byte[] Uuid => CharacteristicUuids.IndoorBikeData;
        public byte[] ServiceUuid => ServiceUuids.Ftms;

        /// <summary>
        /// Virtual, so a subclass can mark the characteristic optional; this class marks it
        /// required.
        /// </summary>
        public virtual bool IsOptional => false;

        public IObservable<ushort?> InstantSpeedUpdated => _instantSpeedSubject;
        public IObservable<ushort?> AverageSpeedUpdated => _averageSpeedSubject;
        public IObservable<ushort?> InstantCadenceUpdated => _instantCadenceSubject;
        public IObservable<ushort?> AverageCadenceUpdated => _averageCadenceSubject;
        public IObservable<uint?> TotalDistanceUpdated => _totalDistanceSubject;
        public IObservable<short?> ResistanceLevelUpdated => _resistanceLevelSubject;
        public IObservable<short?> InstantPowerUpdated => _instantPowerSubject;
        public IObservable<short?> AveragePowerUpdated => _averagePowerSubject;
        public IObservable<ushort?> TotalEnergyUpdated => _totalEnergySubject;
        public IObservable<ushort?> EnergyPerHourUpdated => _energyPerHourSubject;
        public IObservable<byte?> EnergyPerMinuteUpdated => _energyPerMinuteSubject;
        public IObservable<byte?> HeartRateUpdated => _heartRateSubject;
        public IObservable<byte?> MetabolicEquivalentUpdated => _metabolicEquivalentSubject;
        public IObservable<ushort?> ElapsedTimeUpdated => _elapsedTimeSubject;
        public IObservable<ushort?> RemainingTimeUpdated => _remainingTimeSubject;

        public double       WheelCircumference { get; set; }

        /// <summary>
        /// Null input, or a value shorter than the two flag bytes, throws before anything is
        /// published. A field that runs past the end of the value throws from ParseField, but only
        /// after the fields before it have already been published.
        /// </summary>
        public void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            if (attribute.Value.Length < 2) throw new ArgumentException(nameof(attribute.Value));

            var fieldsPresentList = new List<IndoorBikeDataField>();
    
            // Position 0 is inverted compared with every other flag: instantaneous speed is
            // present when the bit is clear. So a packet whose two flag bytes are both zero still
            // carries speed at offset 2.
            if (!attribute.Value[0].IsFlagSetAtPosition(0)) fieldsPresentList.Add(IndoorBikeDataField.InstantaneousSpeed);
            if (attribute.Value[0].IsFlagSetAtPosition(1)) fieldsPresentList.Add(IndoorBikeDataField.AverageSpeed);
            if (attribute.Value[0].IsFlagSetAtPosition(2)) fieldsPresentList.Add(IndoorBikeDataField.InstantaneousCadence);
            if (attribute.Value[0].IsFlagSetAtPosition(3)) fieldsPresentList.Add(IndoorBikeDataField.AverageCadence);
            if (attribute.Value[0].IsFlagSetAtPosition(4)) fieldsPresentList.Add(IndoorBikeDataField.TotalDistance);
            if (attribute.Value[0].IsFlagSetAtPosition(5)) fieldsPresentList.Add(IndoorBikeDataField.ResistanceLevel);
            if (attribute.Value[0].IsFlagSetAtPosition(6)) fieldsPresentList.Add(IndoorBikeDataField.InstantaneousPower);
            if (attribute.Value[0].IsFlagSetAtPosition(7)) fieldsPresentList.Add(IndoorBikeDataField.AveragePower);
            
            // Only positions 0 to 4 of the second flag byte are checked; any other bit set there
            // is ignored.
            if (attribute.Value[1].IsFlagSetAtPosition(0)) fieldsPresentList.Add(IndoorBikeDataField.ExpendedEnergy);
            if (attribute.Value[1].IsFlagSetAtPosition(1)) fieldsPresentList.Add(IndoorBikeDataField.HeartRate);
            if (attribute.Value[1].IsFlagSetAtPosition(2)) fieldsPresentList.Add(IndoorBikeDataField.MetabolicEquivalent);
            if (attribute.Value[1].IsFlagSetAtPosition(3)) fieldsPresentList.Add(IndoorBikeDataField.ElapsedTime);
            if (attribute.Value[1].IsFlagSetAtPosition(4)) fieldsPresentList.Add(IndoorBikeDataField.RemainingTime);

            // Data starts right after the two flag bytes. Example: the first byte has position 0
            // clear and positions 2 and 6 set, and the second byte is zero. Speed is then at
            // offset 2, cadence at 4 and power at 6, so the value must be at least 8 bytes long.
            var dataOffset = 2;
            foreach (var field in fieldsPresentList)
            {
                // ParseField returns the field's width, so adding it moves the offset to the start
                // of the next present field.
                dataOffset += ParseField(attribute.Value, dataOffset, field);
            }
        }

        /// <summary>
        /// Empty and virtual. Losing the device resets no subject, so subscribers keep seeing the
        /// last values.
        /// </summary>
        public virtual void SetUnavailable()
        {
        }

        /// <summary>
        /// Checks that the whole field fits from offset, sends the bytes to the typed helper for
        /// that field, and returns the field's width to the caller. Example: a 2-byte field at
        /// offset 6 needs an array of length 8 or more.
        /// </summary>
        private int ParseField(byte[] attribute, int offset, IndoorBikeDataField field)
        {
            var fieldSize = GetFieldSize(field);
            if (attribute.Length < fieldSize + offset) throw new ArgumentException(nameof(attribute));
            switch (field)
            {
                case IndoorBikeDataField.InstantaneousSpeed:
                    this.HandleUshortAttributeValue(attribute, offset, _instantSpeedSubject);
                    break;
                case IndoorBikeDataField.AverageSpeed:
                    this.HandleUshortAttributeValue(attribute, offset, _averageSpeedSubject);
                    break;
                case IndoorBikeDataField.InstantaneousCadence:
                    this.HandleUshortAttributeValue(attribute, offset, _instantCadenceSubject);
                    break;
                case IndoorBikeDataField.AverageCadence:
                    this.HandleUshortAttributeValue(attribute, offset, _averageCadenceSubject);
                    break;
                case IndoorBikeDataField.TotalDistance:
                    this.HandleUint24AttributeValue(attribute, offset, _totalDistanceSubject);
                    break;
                case IndoorBikeDataField.ResistanceLevel:
                    this.HandleShortAttributeValue(attribute, offset, _resistanceLevelSubject);
                    break;
                case IndoorBikeDataField.InstantaneousPower:
                    this.HandleShortAttributeValue(attribute, offset, _instantPowerSubject);
                    break;
                case IndoorBikeDataField.AveragePower:
                    this.HandleShortAttributeValue(attribute, offset, _averagePowerSubject);
                    break;
                // One flag covers three values packed into 5 bytes: total energy (2 bytes), then
                // energy per hour (2 bytes), then energy per minute (1 byte).
                case IndoorBikeDataField.ExpendedEnergy:
                    this.HandleUshortAttributeValue(attribute, offset, _totalEnergySubject);
                    this.HandleUshortAttributeValue(attribute, offset + 2, _energyPerHourSubject);
                    this.HandleByteAttributeValue(attribute, offset + 4, _energyPerMinuteSubject);
                    break;
                case IndoorBikeDataField.HeartRate:
                    this.HandleByteAttributeValue(attribute, offset, _heartRateSubject);
                    break;
                case IndoorBikeDataField.MetabolicEquivalent:
                    this.HandleByteAttributeValue(attribute, offset, _metabolicEquivalentSubject);
                    break;
                case IndoorBikeDataField.ElapsedTime:
                    this.HandleUshortAttributeValue(attribute, offset, _elapsedTimeSubject);
                    break;
                case IndoorBikeDataField.RemainingTime:
                    this.HandleUshortAttributeValue(attribute, offset, _remainingTimeSubject);
                    break;
            }
            return fieldSize;
        }

        /// <summary>
        /// The widths of the present fields, plus 2 for the flags, give the minimum payload length.
        /// With every optional flag set and speed's bit also set (so speed is absent), the fields
        /// sum to 26 bytes, for a 28-byte value. With speed present too, the sum is 28, for 30
        /// bytes.
        /// </summary>
        private static int GetFieldSize(IndoorBikeDataField field)
        {
            var fieldSize = 0;
            switch (field)
            {
                case IndoorBikeDataField.InstantaneousSpeed:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.AverageSpeed:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.InstantaneousCadence:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.AverageCadence:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.TotalDistance:
                    fieldSize = 3;
                    break;
                case IndoorBikeDataField.ResistanceLevel:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.InstantaneousPower:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.AveragePower:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.ExpendedEnergy:
                    fieldSize = 5;
                    break;
                case IndoorBikeDataField.HeartRate:
                    fieldSize = 1;
                    break;
                case IndoorBikeDataField.MetabolicEquivalent:
                    fieldSize = 1;
                    break;
                case IndoorBikeDataField.ElapsedTime:
                    fieldSize = 2;
                    break;
                case IndoorBikeDataField.RemainingTime:
                    fieldSize = 2;
                    break;
            }
            return fieldSize;
        }
    }
}
