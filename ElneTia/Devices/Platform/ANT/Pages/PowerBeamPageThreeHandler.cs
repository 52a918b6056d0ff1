/*
 * Decodes a trainer status page and, while the device is calibrating, drives a warm-up then
 * roll-down sequence by queuing encrypted reverse-channel commands. Handle unpacks the payload
 * into instance fields, and ProcessCalibration reads them in the same call. _targetMode and
 * _calibrationStartTime persist between pages to track the phase and the warm-up timer, and
 * elapsed seconds are published through TimeElapsed. When the device is connected but not
 * calibrating, each page increments the device's RfCounter and asks the device to refresh its
 * control-mode parameters.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Util;

namespace ElneTia.Devices.Platform.ANT.Pages
{
	public class PowerBeamPageThreeHandler : IPageHandler
	{
		private bool _isBeamStatusHome;
		private bool _isBeamStatusAway;
		private bool _shouldSpeedUp;
		private bool _shouldSlowDown;
		private int _beamPosition;
		private int _rollDownInMs;
		private PowerBeamOperatingMode _targetMode;
		private int _calibrationStatus;
		private int _rollerSpeed;
		private PowerBeamOperatingMode _operatingMode;
		private readonly ISubject<double> _timeElapsedSubject = new Subject<double>();
		private DateTime _calibrationStartTime;

		private readonly IAntChannelTracker _antChannelTracker;
		private readonly IAntConnector _antConnector;
		private readonly HAL.ANT.Interfaces.IANTHardwareConnector _antHardwareConnector;
		private readonly IANTCommandQueue _queue;

		public PowerBeamPageThreeHandler(
			IAntChannelTracker antChannelTracker, 
			IAntConnector antConnector, 
			HAL.ANT.Interfaces.IANTHardwareConnector antHardwareConnector, 
			IANTCommandQueue queue
			)
		{
			_antChannelTracker = antChannelTracker;
			_antConnector = antConnector;
			_antHardwareConnector = antHardwareConnector;
			_queue = queue;
		}

		public bool CanHandle(AntResponse antResponse, byte pageNumber)
		{
			// Only the low two bits are tested, so any page number ending in binary 10 matches,
			// such as 0x02, 0x06 or 0x42.
			return (pageNumber & (1 << 0 | 1 << 1)) == 2;
		}

		public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
		{
			var powerBeamDevice = device as PowerBeamDevice;
			if (powerBeamDevice == null) return;

			// The away and home flags are true when their bit is clear, unlike the speed-up and
			// slow-down flags, which are true when set.
			_isBeamStatusAway         = (dataPayload[1] & (1 << 6)) == 0;
			_isBeamStatusHome         = (dataPayload[1] & (1 << 7)) == 0;
			_shouldSpeedUp            = (dataPayload[1] & (1 << 5)) != 0;
			_shouldSlowDown           = (dataPayload[1] & (1 << 4)) != 0;
			// The beam position is 12 bits, with the low nibble of byte 1 as the high part; bytes
			// 0x03, 0x20 give 0x320 = 800.
			_beamPosition             = (dataPayload[1] & 0b0000_1111) << 8 | dataPayload[2];
			// The roll-down time is big-endian, with byte 3 as the high byte.
			_rollDownInMs             = (dataPayload[3] << 8) | dataPayload[4];
			// Byte 5 carries the operating mode in its high nibble and the calibration status in
			// its low nibble.
			_operatingMode            = (PowerBeamOperatingMode)((dataPayload[5] & 0b1111_0000) >> 4);
			_calibrationStatus        = dataPayload[5] & 0b1111;
			// The roller speed is 13 bits, with the low five bits of byte 6 as the high part and
			// byte 7 as the low byte.
			_rollerSpeed              = dataPayload[7] | ((dataPayload[6] & 0b0001_1111) << 8);

			// In any other device state the page only updates the decoded fields.
			if (powerBeamDevice.State == Client.Interfaces.DeviceState.Connected)
			{
				if (powerBeamDevice.IsCalibrating)
					ProcessCalibration(powerBeamDevice);
				else
				{
					powerBeamDevice.RfCounter++;
					// Only the low byte of the incremented counter is passed.
					powerBeamDevice.RefreshControlModeParameters((byte)powerBeamDevice.RfCounter);
				}
			}
		}

		public enum PowerBeamOperatingMode
		{
			/// <summary>
			/// No operating mode is active
			/// </summary>
			NoModeSelected = 0,

			/// <summary>
			/// Manual Target
			/// </summary>
			ManualTarget = 1,

			/// <summary>
			/// Manual Slope
			/// </summary>
			ManualSlope = 2,

			/// <summary>
			/// Target Range
			/// </summary>
			TargetRange = 3,

			/// <summary>
			/// Slope Mode
			/// </summary>
			Slope = 4,

			/// <summary>
			/// PC Profile
			/// </summary>
			Pc = 5,

			/// <summary>
			/// Calibration Mode Phase One
			/// </summary>
			CalibrationModeWarmUp = 12,

			/// <summary>
			/// Calibration Mode Phase Two, Roll Down
			/// </summary>
			CalibrationModeRollDown = 13,

			/// <summary>
			/// Calibration Mode Speed Adjust
			/// </summary>
			CalibrationModeManual = 14,

			/// <summary>
			/// Calibration Mode Clear Calibration
			/// </summary>
			CalibrationModeRestoreFactoryDefaults = 15
		}

		public enum PowerBeamCalibrationStatus
		{
			TooSlow = 0,

			Okay = 1,

			TooFast = 2,

			OutOfRange = 3,

			Success = 11,

			Failure = 12,
		}

		/// <summary>
		/// Emits the elapsed warm-up seconds once for each page handled in the warm-up branch.
		/// </summary>
		public IObservable<double> TimeElapsed => _timeElapsedSubject;

		/// <summary>
		/// While the elapsed time is at or below this value, warm-up commands keep being sent; with
		/// the default of 0, warm-up ends on the first page showing any elapsed time.
		/// </summary>
		public int WarmUpTimerSeconds { get; set; }

		private void ProcessCalibration(PowerBeamDevice device)
		{
			// Without a tracked channel nothing can be sent, so the page is dropped and the
			// calibration state is left unchanged.
			var channel = _antChannelTracker.GetChannelFor(device.Id);

			if (channel == null) return;

			if (device.IsCalibrating)
			{
				// The warm-up branch is entered when the trainer reports an idle or manual mode,
				// or reports warm-up before roll-down has been requested. Once _targetMode is
				// RollDown, a lingering warm-up report matches neither branch and sends nothing,
				// as do other modes such as Slope or Pc.
				if (_operatingMode == PowerBeamOperatingMode.ManualSlope ||
				    _operatingMode == PowerBeamOperatingMode.ManualTarget ||
				    _operatingMode == PowerBeamOperatingMode.NoModeSelected ||
				    (_operatingMode == PowerBeamOperatingMode.CalibrationModeWarmUp && 
				     _targetMode != PowerBeamOperatingMode.CalibrationModeRollDown))
				{
					// The timer starts only on the first entry into warm-up, so later pages keep
					// the same start time.
					if (_targetMode != PowerBeamOperatingMode.CalibrationModeWarmUp)
					{
						_calibrationStartTime = DateTime.Now;

						_targetMode = PowerBeamOperatingMode.CalibrationModeWarmUp;
					}

					switch ((PowerBeamCalibrationStatus) _calibrationStatus)
					{
						// A roller that is too slow or too fast restarts the warm-up timer, so the
						// warm-up period has to pass without interruption at an acceptable speed.
						case PowerBeamCalibrationStatus.TooSlow:
							_calibrationStartTime = DateTime.Now;
							break;
						case PowerBeamCalibrationStatus.TooFast:
							_calibrationStartTime = DateTime.Now;
							break;
					}
					
					var elapsedSeconds = (DateTime.Now - _calibrationStartTime).TotalSeconds;

					_timeElapsedSubject.OnNext(elapsedSeconds);

					// Example: with WarmUpTimerSeconds at 60 and 45 s elapsed, another warm-up
					// command is sent and the method returns; at 61 s the code below switches to
					// roll-down.
					if (elapsedSeconds <= WarmUpTimerSeconds)
					{
						device.RfCounter++;
						// Byte 0 echoes the low byte of the counter and byte 1 carries the target
						// mode in its high nibble, so warm-up (12) becomes 0xC0; the other six
						// bytes are zero.
						_queue.Enqueue(new SarisReverseChannelCommand(channel.Value, _antConnector, _antHardwareConnector)
						{
							EncryptedData = PowerBeamEncryption.EncyptMessage(device.DeviceNumber, device.RfCounter,
								new byte[]
								{
									(byte)device.RfCounter,
									(byte)(((int)_targetMode) << 4),
									0x00,
									0x00,
									0x00,
									0x00,
									0x00,
									0x00,
								})
						});

						return;
					}

					// The warm-up time has run out, so the target moves to roll-down and that
					// request is sent immediately.
					_targetMode = PowerBeamOperatingMode.CalibrationModeRollDown;
					device.RfCounter++;
					_queue.Enqueue(new SarisReverseChannelCommand(channel.Value, _antConnector, _antHardwareConnector)
					{
						EncryptedData = PowerBeamEncryption.EncyptMessage(device.DeviceNumber, device.RfCounter,
							new byte[]
							{
								(byte)device.RfCounter,
								(byte)(((int)_targetMode) << 4),
								0x00,
								0x00,
								0x00,
								0x00,
								0x00,
								0x00,
							})
					});
				}
				else if (_operatingMode == PowerBeamOperatingMode.CalibrationModeRollDown)
				{
					// Each in-progress status keeps requesting roll-down. Success passes the
					// decoded roll-down time to the device and Failure reports a failure, and both
					// set the target to NoModeSelected, so the command below carries mode 0. Any
					// status value not listed leaves _targetMode unchanged.
					switch ((PowerBeamCalibrationStatus) _calibrationStatus)
					{
						case PowerBeamCalibrationStatus.TooSlow:
							_targetMode = PowerBeamOperatingMode.CalibrationModeRollDown;
							break;
						case PowerBeamCalibrationStatus.TooFast:
							_targetMode = PowerBeamOperatingMode.CalibrationModeRollDown;
							break;
						case PowerBeamCalibrationStatus.Okay:
							_targetMode = PowerBeamOperatingMode.CalibrationModeRollDown;
							break;
						case PowerBeamCalibrationStatus.OutOfRange:
							_targetMode = PowerBeamOperatingMode.CalibrationModeRollDown;
							break;
						case PowerBeamCalibrationStatus.Success:
							_targetMode = PowerBeamOperatingMode.NoModeSelected;
							device.CalibrationSuccess(_rollDownInMs);
							break;
						case PowerBeamCalibrationStatus.Failure:
							_targetMode = PowerBeamOperatingMode.NoModeSelected;
							device.CalibrationFailed();
							break;
					}
				
					// A command is sent for every roll-down page, including the one that ends
					// calibration.
					device.RfCounter++;
					_queue.Enqueue(new SarisReverseChannelCommand(channel.Value, _antConnector, _antHardwareConnector)
					{
						EncryptedData = PowerBeamEncryption.EncyptMessage(device.DeviceNumber, device.RfCounter,
							new byte[]
							{
								(byte)device.RfCounter,
								(byte)(((int)_targetMode) << 4),
								0x00,
								0x00,
								0x00,
								0x00,
								0x00,
								0x00,
							})
					});
				}
			}
		}
	}
}
