/*
 * Drives a PowerBeam trainer over one control characteristic: ERG commands, standard resistance
 * commands and a calibration sequence are sent as ten-byte messages on WriteToCharacteristic, and
 * the device's ten-byte indications come back through HandleAttributeReceived. Calibration is a
 * small state machine held in _isWarmingUp and _isRollingDown. StartCalibration sets headless
 * mode, waits two seconds, then starts warm-up or, with SkipWarmUp, roll-down. Warm-up responses
 * move it on to roll-down, and a roll-down completion reports a SpindownResult and returns the
 * trainer to headless mode. Indications arriving while neither flag is set are ignored.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class PowerBeamControlPoint : IControlPoint, INeedsIndications
    {
        private readonly ISubject<WriteToCharacteristicRequest> _writeToCharacteristicSubject =
            new Subject<WriteToCharacteristicRequest>();

        private readonly ISubject<ISpindownResult> _spindownResult =
            new Subject<ISpindownResult>();

        private readonly ISubject<bool> _isCalibrationReady =
            new Subject<bool>();

        public byte[] Uuid => new byte[] { 0xCA, 0x31, 0xA5, 0x33, 0xA8, 0x58, 0x4D, 0xC7, 0xA6, 0x50, 0xFD, 0xEB, 0x6D, 0xAD, 0x4C, 0x14 }.Reverse().ToArray();
        public byte[] ServiceUuid => ServiceUuids.PowerBeam;
        
        /// <summary>
        /// Fixed rider weight sent with every standard-mode command; 60.0 kg becomes 6000 in
        /// hundredths.
        /// </summary>
        public double WeightKg => 60.0;
        
        public IObservable<bool> IsCalibrationReady => _isCalibrationReady;

        public IObservable<ISpindownResult> SpindownResult => _spindownResult;

        public bool SkipWarmUp { get; set; }

        /// <summary>
        /// At most one of these flags is true at any time; when both are false, incoming
        /// indications are ignored.
        /// </summary>
        private bool _isWarmingUp;
        private bool _isRollingDown;

        private enum CycleOpsMode
        {
            Headless = 0x00,
            ManualPower = 0x01,
            ManualSlope = 0x02,
            WarmUp = 0x04,
            RollDown = 0x05
        }

        private enum CycleOpsStatus
        {
            NoneOrOkay = 0x00,
            SpeedUp = 0x01,
            SlowDown = 0x02,
            TestInitializing = 0x03,
            InProcess = 0x04,
            TestPass = 0x05,
            TestFail = 0x06
        }
        
        private static readonly byte[] SetHeadlessMode = 
            { 0x00, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private static readonly byte[] SetWarmUpMode = 
            { 0x00, 0x10, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private static readonly byte[] SetRollDownMode = 
            { 0x00, 0x10, 0x05, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        
        /// <summary>
        /// Compared against the first four bytes of an indication to tell which kind of response it
        /// is.
        /// </summary>
        private static readonly byte[] ResponsePrefix =
            { 0x01, 0x00, 0x00, 0x10 };

        private static readonly byte[] RollDownResponsePrefix =
            { 0x01, 0x00, 0x05, 0x10 };

        private static readonly byte[] RollDownCompletePrefix =
            { 0x01, 0x00, 0x09, 0x10 };

        public void HandleAttributeReceived(IAttribute attribute)
        {
            HandleCalibrationData(attribute.Value);
        }

        public bool IsOptional => false;

        public void SetUnavailable()
        {
        }

        public IObservable<WriteToCharacteristicRequest> WriteToCharacteristic => _writeToCharacteristicSubject;

        /// <summary>
        /// Both flags are set only inside the delayed continuation, so indications arriving during
        /// the two-second wait are handled under whatever state held before the call, which is none
        /// on a first run.
        /// </summary>
        public void StartCalibration()
        {
            SendCycleOpsMessage(SetHeadlessMode);

            System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2.0))
                .ContinueWith(_ =>
                {
                    // Skipping warm-up means no warm-up response will raise calibration-ready, so
                    // it is raised here right after roll-down is requested.
                    if (SkipWarmUp)
                    {
                        _isWarmingUp = false;
                        _isRollingDown = true;
                        SendCycleOpsMessage(SetRollDownMode);
                        _isCalibrationReady.OnNext(true); 
                    }
                    else
                    {
                        _isWarmingUp = true;
                        _isRollingDown = false;
                        SendCycleOpsMessage(SetWarmUpMode);
                    }
                });
        }

        public void SetErgMode(IErgMode ergMode)
        {
            // Power is split little-endian into the fourth and fifth bytes; 250 W gives 0xFA then
            // 0x00, and any bits above 16 are dropped.
            var powerLow = (byte)(ergMode.Power & 0xFF);
            var powerHigh = (byte)((ergMode.Power >> 8) & 0xFF);
            _writeToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = new  byte[]
                {
                    0x00,
                    0x10,
                    0x01,
                    powerLow,
                    powerHigh,
                    0x00,
                    0x00,
                    0x00,
                    0x00,
                    0x00,
                },
            });
        }

        public void SetStandardMode(IStandardMode standardMode)
        {
            // Weight goes out little-endian in hundredths: 6000 is 0x1770, so 0x70 is sent first
            // and then 0x17.
            var weightWithDecimals = (int)Math.Round(WeightKg * 100);
            var weightLow = (byte)(weightWithDecimals & 0xFF);
            var weightHigh = (byte)(weightWithDecimals >> 8 & 0xFF);
            // The level is scaled by ten and truncated to a byte, so a level of 3 is sent as 30.
            var levelWithDecimal = (byte)(((double)standardMode.Level) * 10);
            var levelLow = (byte)(levelWithDecimal & 0xFF);
            var levelHigh = (byte)(levelWithDecimal >> 8 & 0xFF);
            _writeToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = new  byte[]
                {
                    0x00,
                    0x10,
                    0x02,
                    weightLow,
                    weightHigh,
                    levelLow,
                    levelHigh,
                    0x00,
                    0x00,
                    0x00,
                },
            });
        }

        private void HandleCalibrationData(byte[] data)
        {
            // An indication that is not exactly ten bytes long is dropped before the calibration
            // state is checked.
            if (data.Length != 10)
            {
                return;
            }

            if (_isWarmingUp)
            {
                HandleCalibrationWarmUpData(data);
            }
            else if (_isRollingDown)
            {
                HandleCalibrationRollDownData(data);
            }
        }

        private void HandleCalibrationWarmUpData(byte[] data)
        {
            // During warm-up, an in-process status raises calibration-ready, once for each such
            // indication.
            if (data.Take(4).SequenceEqual(ResponsePrefix) && data[4] == (byte)CycleOpsStatus.InProcess)
            {
                _isCalibrationReady.OnNext(true);
            }
            else if (data.Take(4).SequenceEqual(RollDownResponsePrefix) && data[4] == (byte)CycleOpsStatus.NoneOrOkay)
            {
                // A roll-down response with an okay status ends warm-up and requests roll-down
                // mode.
                _isWarmingUp = false;
                _isRollingDown = true;
                SendCycleOpsMessage(SetRollDownMode);
            }
        }

        private void HandleCalibrationRollDownData(byte[] data)
        {
            if (!data.Take(4).SequenceEqual(RollDownCompletePrefix))
            {
                return;
            }

            // The status is the last byte, index nine, because the length was already checked to
            // be ten; statuses other than pass and fail leave roll-down running.
            var status = data.Last();
            switch (status)
            {
                case (byte)CycleOpsStatus.TestPass:
                    var calibrationValue = GetCalibrationValue(data);
                    // The raw value is divided by 1000, so 10000 gives 10.0.
                    _spindownResult.OnNext(new SpindownResult(calibrationValue / 1000.0f, 0.0f, 0, CalibrationStatus.Success));
                    FinishCalibration();
                    break;
                case (byte)CycleOpsStatus.TestFail:
                    _spindownResult.OnNext(new SpindownResult(0.0f, 0.0f, 0, CalibrationStatus.Failure));
                    FinishCalibration();
                    break;
            }
        }

        private void SendCycleOpsMessage(byte[] data)
        {
            _writeToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = data,
            });
        }

        private static ushort GetCalibrationValue(byte[] data)
        {
            // Little-endian 16-bit value from bytes four and five: 0x10 then 0x27 gives 0x2710,
            // which is 10000.
            return (ushort)((data[5] << 8) | data[4]);
        }

        /// <summary>
        /// Clears both flags before returning the trainer to headless mode, so later indications
        /// are ignored until the next StartCalibration.
        /// </summary>
        private void FinishCalibration()
        {
            _isWarmingUp = false;
            _isRollingDown = false;
            SendCycleOpsMessage(SetHeadlessMode);
        }
    }
}
