/*
 * Controls the fitness machine: it first wins control by writing a request repeatedly, then sends
 * load, resistance and spin-down commands and turns the machine's indicated replies into
 * observable streams. Connect starts a timer that writes the request-control opcode at once and
 * then every two seconds. The loop stops when HandleAttributeReceived sees a success reply for
 * that opcode, which also sets _haveControl and sends the stored initial load. Every public
 * command checks _haveControl first and, without it, restarts the request loop instead of writing.
 * Spin-down results come from two places: target speeds from this characteristic's reply, and
 * success or failure from the status characteristic given to the constructor.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Extensions;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class FtmsFitnessMachineControlPoint : ControlPointDecoder, INeedsIndications
    {
        /// <summary>
        /// Compared with the first 16-bit field of a spin-down reply, in that field's raw units;
        /// the comparison picks which target-speed stream gets a value.
        /// </summary>
        private readonly ushort LOW_SPEED_MINIMUM = 1000;

        private readonly IScheduler _scheduler;

        private readonly ISubject<ICharacteristic> _characteristicUnavailable = new Subject<ICharacteristic>();
        public IObservable<ICharacteristic> CharacteristicUnavailable => _characteristicUnavailable;

        /// <summary>
        /// Behavior subjects start at null and replay their latest value, so a late subscriber
        /// still gets the last spin-down target speed.
        /// </summary>
        private readonly ISubject<ushort?> _targetSpeedHighSubject = new BehaviorSubject<ushort?>(null);
        private readonly ISubject<ushort?> _targetSpeedLowSubject = new BehaviorSubject<ushort?>(null);
        /// <summary>
        /// Starts false, goes false when a spin-down starts, and goes true when a spin-down reply
        /// arrives unless FinishSpindownCalibration was called first.
        /// </summary>
        private readonly ISubject<bool> _calibrationReadySubject = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Plain subject: results pushed before a subscription are not replayed.
        /// </summary>
        private readonly ISubject<CalibrationStatus> _spindownResultSubject = new Subject<CalibrationStatus>();
        private bool _finishCalibrationRequested;
        /// <summary>
        /// True only from a successful request-control reply until Disconnect or a
        /// control-not-permitted reply; every outgoing command checks it.
        /// </summary>
        private bool _haveControl;
        /// <summary>
        /// Non-null while the request loop runs; HandleAttributeReceived uses this to avoid
        /// starting a second loop.
        /// </summary>
        private IDisposable _requestControlTimer;
        private short _minimumResistanceLevel;

        private enum OpCode
        {
            RequestControl = 0x00,
            Reset = 0x01,
            SetResistance = 0x04,
            SetLoad = 0x05,
            StartSession = 0x07,
            StopSession = 0x08,
            SpinDownControl = 0x13
        }

        private enum OpCodeResponse
        {
            Success = 0x01,
            OpCodeNotSupported = 0x02,
            InvalidParameter = 0x03,
            OperationFailed = 0x04,
            ControlNotPermitted = 0x05,
            Response = 0x80
        }

        private enum SpinDownControlParameter
        {
            Start = 0x01,
            Ignore = 0x02
        }

        public override byte[] Uuid => CharacteristicUuids.FitnessMachineControlPoint;

        public override byte[] ServiceUuid => ServiceUuids.Ftms;

        public override bool IsOptional => true;

        public IObservable<ushort?> TargetSpeedHighUpdated => _targetSpeedHighSubject;

        public IObservable<ushort?> TargetSpeedLowUpdated => _targetSpeedLowSubject;

        public IObservable<bool> IsCalibrationReady => _calibrationReadySubject;

        public IObservable<CalibrationStatus> SpindownResultResult => _spindownResultSubject;

        /// <summary>
        /// Watts sent as soon as control is granted; SetLoad without control overwrites it, so the
        /// latest requested load is applied once control arrives.
        /// </summary>
        private short _initialLoad = 150;

        public FtmsFitnessMachineControlPoint(IScheduler scheduler, FtmsFitnessMachineStatus ftmsStatus)
        {
            _scheduler = scheduler;

            ftmsStatus.SpinDownStatusUpdated
                .Where(status => status.HasValue)
                .Select(status => status.Value)
                .Subscribe(UpdateSpindownStatus);
        }
        
        private void UpdateSpindownStatus(SpinDownStatus status)
        {
            // Only Success and Error produce a result; any other status is ignored.
            switch (status)
            {
                case SpinDownStatus.Success:
                    _spindownResultSubject.OnNext(CalibrationStatus.Success);
                    break;
                case SpinDownStatus.Error:
                    _spindownResultSubject.OnNext(CalibrationStatus.Failure);
                    break;
            }
        }

        public short MinimumResistanceLevel
        {
            get => _minimumResistanceLevel;
            // Negative values are stored as 0; MaximumResistanceLevel has no such clamp.
            set => _minimumResistanceLevel = value < 0 ? (short) 0 : value;
        }

        public short MaximumResistanceLevel { get; set; }

        public override void HandleAttributeReceived(IAttribute attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Value == null) throw new ArgumentNullException(nameof(attribute.Value));
            // Three bytes cover the reply code, the echoed opcode and the result.
            if (attribute.Value.Length < 3) throw new ArgumentException(nameof(attribute.Value));

            //Not an Opcode response, do nothing
            if (attribute.Value[0] != (byte) OpCodeResponse.Response) return;

            // Example: an indication 80 00 01 answers RequestControl with Success and goes on to
            // HandleSuccessfulResponse.
            if (attribute.Value[2] == (byte) OpCodeResponse.Success)
            {
                TrackingLastFileLogger.LastInstance?.WriteLine($"OpCode request succeeded! Response={attribute.Value.AsDebugString()}", nameof(FtmsFitnessMachineControlPoint));
                HandleSuccessfulResponse(attribute);
            }
            else if (attribute.Value[2] == (byte) OpCodeResponse.ControlNotPermitted) //In use by another app
            {
                TrackingLastFileLogger.LastInstance?.WriteLine(
                    $"OpCode request failed, control not permitted! Response={attribute.Value.AsDebugString()}", nameof(FtmsFitnessMachineControlPoint));
                // After losing control, later commands go back to the request loop; a loop is
                // started here only when none is running.
                _haveControl = false;
                if (_requestControlTimer == null) RequestControl();
            }
            else TrackingLastFileLogger.LastInstance?.WriteLine($"OpCode request failed! Response={attribute.Value.AsDebugString()}", nameof(FtmsFitnessMachineControlPoint));
        }

        private void HandleSuccessfulResponse(IAttribute attribute)
        {
            // Byte 1 echoes the answered opcode; successes for other opcodes need no follow-up.
            var request = attribute.Value[1];

            switch (request)
            {
                case (byte) OpCode.RequestControl:
                    _requestControlTimer?.Dispose();
                    _requestControlTimer = null;
                    _haveControl = true;
                    SetLoad(_initialLoad);
                    break;
                case (byte) OpCode.SpinDownControl:
                    HandleSpindownResponse(attribute.Value);
                    break;
            }
        }

        public void Connect()
        {
            RequestControl();
        }

        public void Disconnect()
        {
            _haveControl = false;
            _requestControlTimer?.Dispose();
            _requestControlTimer = null;
        }

        private void RequestControl()
        {
            _requestControlTimer?.Dispose();
            // Fires immediately, then every two seconds, until disposed; the single zero byte is
            // the RequestControl opcode.
            _requestControlTimer = Observable
                .Timer(TimeSpan.Zero, TimeSpan.FromSeconds(2), _scheduler)
                .Subscribe(_ => WriteToFtmsControlPoint(new byte[1]));
        }

        public void SetResistanceMode(float scale)
        {
            // Without control the requested scale is dropped, unlike SetLoad, which keeps its
            // value.
            if (!_haveControl)
            {
                RequestControl();
                return;
            }

            scale = scale < 0 ? 0 : (scale > 1 ? 1 : scale);

            short resistance;
            // Equal limits (both 0 by default) fall back to a 0 to 10 range: scale 0.25 gives 2.5,
            // which Math.Round rounds to even, 2. With limits 0 and 100, scale 0.456 gives 45.6,
            // rounded to 46.
            if (MinimumResistanceLevel == MaximumResistanceLevel)
                resistance = (short)Math.Round(scale * 10);
            else
                resistance = (short)Math.Round(((MaximumResistanceLevel - MinimumResistanceLevel) * scale) + MinimumResistanceLevel);

            WriteToFtmsControlPoint(new byte[] { (byte)OpCode.SetResistance }.Concat(BitConverter.GetBytes(resistance)).ToArray(), true);
        }

        public void SetLoad(short watts)
        {
            if (!_haveControl)
            {
                _initialLoad = watts;
                RequestControl();
                return;
            }

            // BitConverter follows platform byte order; on a little-endian device 200 W becomes C8
            // 00, so the command is 05 C8 00.
            var wattsBytes = BitConverter.GetBytes(watts);

            WriteToFtmsControlPoint(new[] {(byte) OpCode.SetLoad, wattsBytes[0],wattsBytes[1]}, true);
        }

        public void StartSpindownCalibration()
        {
            if (!_haveControl)
            {
                // A start without control reports failure at once; the caller must start again
                // after control arrives.
                _spindownResultSubject.OnNext(CalibrationStatus.Failure);
                RequestControl();
                return;
            }

            _finishCalibrationRequested = false;
            _calibrationReadySubject.OnNext(false);
            WriteToFtmsControlPoint(new[] {(byte) OpCode.SpinDownControl, (byte) SpinDownControlParameter.Start});
        }

        public void FinishSpindownCalibration()
        {
            _finishCalibrationRequested = true;
        }

        public override void SetUnavailable()
        {
            _requestControlTimer?.Dispose();
            _requestControlTimer = null;
            _characteristicUnavailable.OnNext(this);
        }

        private void HandleSpindownResponse(byte[] attribute)
        {
            if (attribute == null) throw new ArgumentNullException(nameof(attribute));
            if (attribute.Length != 7) throw new ArgumentException(nameof(attribute));

            var fieldFourAndFive = BitConverter.ToUInt16(attribute, 3);
            var fieldSixAndSeven = BitConverter.ToUInt16(attribute, 5);

            // One stream is updated per reply: a first field above 1000 goes to the low stream,
            // otherwise the second field goes to the high stream. On a little-endian device, bytes
            // E8 03 read as 1000, so bytes 5 and 6 go out as the high target.
            if (fieldFourAndFive > LOW_SPEED_MINIMUM)
                _targetSpeedLowSubject.OnNext(fieldFourAndFive);
            else
                _targetSpeedHighSubject.OnNext(fieldSixAndSeven);

            if (!_finishCalibrationRequested) _calibrationReadySubject.OnNext(true);
        }

        private void WriteToFtmsControlPoint(byte[] bytes, bool retry = false)
        {
            TrackingLastFileLogger.LastInstance?.WriteLine($"Writing to control point: {bytes.AsDebugString()}", nameof(FtmsFitnessMachineControlPoint));
            // Passes 3 rather than 1 as the last argument when retry is set.
            WriteToControlPoint(bytes, 0x0000, retry ? 3 : 1);
        }
    }
}
