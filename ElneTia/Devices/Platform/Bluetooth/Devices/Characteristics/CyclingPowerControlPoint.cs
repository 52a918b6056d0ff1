/*
 * Drives zero-offset calibration over the cycling power control point. InitZeroOffsetCalibration
 * writes the start-offset-compensation opcode, and the indication that answers it is decoded into
 * a ZeroCalibrationResult pushed to subscribers. Other indications are ignored.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class CyclingPowerControlPoint : ControlPointDecoder, INeedsIndications
    {
        private enum CyclingControlPointOpCodes
        {
            StartOffsetCompensation = 12,
            ResponseCode = 32,
        }

        private static readonly byte[] CyclingPowerControlPointUuid = { 0x66, 0x2A };

        private readonly ISubject<IZeroCalibrationResult> _zeroCalibrationSubject = new Subject<IZeroCalibrationResult>();
        public IObservable<IZeroCalibrationResult> ZeroCalibrationResult => _zeroCalibrationSubject;

        private readonly ISubject<ICharacteristic> _characteristicUnavailable = new Subject<ICharacteristic>();
        public IObservable<ICharacteristic> CharacteristicUnavailable => _characteristicUnavailable;

        public override byte[] Uuid => CyclingPowerControlPointUuid;

        public override byte[] ServiceUuid => ServiceUuids.CyclingPower;

        public override void HandleAttributeReceived(IAttribute e)
        {
            // Only a response (byte 0 = 32) to the start-offset-compensation request (byte 1 = 12)
            // is handled; byte 2 equal to 1 means success, and any other value is reported as a
            // failure with an offset of 0.
            if (e.Value[0] == (byte)CyclingControlPointOpCodes.ResponseCode && e.Value[1] == (byte)CyclingControlPointOpCodes.StartOffsetCompensation)
            {
                if (e.Value[2] == 1)
                {
                    // The offset is read from the last two bytes, low byte first, as a signed
                    // value: 0xF0 then 0xFF gives (short)0xFFF0 = -16 N.
                    var b1 = e.Value[e.Value.Length - 2];
                    var b2 = e.Value[e.Value.Length - 1];
                    var calibratedValueInNewton = (short)(b2 << 8 | b1);

                    _zeroCalibrationSubject.OnNext(new ZeroCalibrationResult(calibratedValueInNewton, AutoZeroStatus.NotSupported, CalibrationStatus.Success));
                }
                else
                {
                    _zeroCalibrationSubject.OnNext(new ZeroCalibrationResult(0, AutoZeroStatus.NotSupported, CalibrationStatus.Failure));
                }
            }
        }

        public void InitZeroOffsetCalibration()
        {
            var buffer = new[] { (byte)CyclingControlPointOpCodes.StartOffsetCompensation };
            // The second argument is eight seconds in milliseconds, 8000, which fits a ushort; the
            // other control point writes in this document pass 0 there.
            WriteToControlPoint(buffer, (ushort)TimeSpan.FromSeconds(8).TotalMilliseconds, 1);
        }

        public override bool IsOptional => true;
        public override void SetUnavailable()
        {
            _characteristicUnavailable.OnNext(this);
        }
    }
}
