/*
 * Finds a CompuTrainer on a serial port, keeps it loaded and turns its telemetry into
 * pipe-separated text messages. Locate probes candidate ports with a greeting and handshake until
 * one answers, then records the port and publishes a FOUND message and availability true. Connect
 * then starts MessageLoop once on the task-pool scheduler. The loop waits until SendMessage has
 * written a first mode command, then reads 7-byte frames, decodes them, publishes DATA messages at
 * most every 125 ms and resends the current mode command about once a second. All state is guarded
 * by one static lock, and Dispose closes the connection on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Platform.CompuTrainer.Devices
{
    public class CompuTrainerConnector : ICompuTrainerConnector, IDisposable
    {
        private static readonly string Tag = typeof(CompuTrainerConnector).Name;
        /// <summary>
        /// Static, so every connector instance shares this one lock.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Throttles DATA messages to at most about eight per second, however fast frames arrive.
        /// </summary>
        private static readonly TimeSpan TelemetryUpdatePeriod = TimeSpan.FromMilliseconds(125);
        /// <summary>
        /// Interval at which MessageLoop resends the current mode command so the trainer keeps its
        /// load.
        /// </summary>
        private static readonly TimeSpan DeviceHeartbeatPeriod = TimeSpan.FromMilliseconds(1000);

        private const string CompuTrainerFoundResponse = "FOUND|";
        private const string CompuTrainerNotFoundResponse = "|FAILED|PortNotFound|";
        private const string CompuTrainerConnectedResponse = "CONNECTED|";
        private const string CompuTrainerDataResponse = "DATA|";
        private const string CompuTrainerButtonResponse = "BUTTON|";

        private const string Greeting = "RacerMate";
        private const string Handshake = "LinkUp";

        private const CompuTrainerMode DefaultMode = CompuTrainerMode.Erg;
        private const int DefaultLoad = 50;
        private const int DefaultGradient = 2;

        /// <summary>
        /// After this many failed Locate scans without a new port appearing, Locate stops probing
        /// ports.
        /// </summary>
        private const int MaxFailedAttempts = 10;

        /// <summary>
        /// Byte length of one telemetry frame; shorter reads are discarded.
        /// </summary>
        private const int ResponseLength = 7;

        private readonly INativeCompuTrainerConnector _conn;
        private readonly IFileLogger _fileLogger;
        private readonly IDeviceScheduler _deviceScheduler;

        private bool _isDisposed;
        private bool _locationAttemptInProgress;
        private string _port;
        private bool _isAvailable;
        private bool _messageLoopRunning;
        /// <summary>
        /// Set only after a mode, load or gradient command is written successfully; until then
        /// MessageLoop reads nothing and sends no heartbeat.
        /// </summary>
        private bool _initialCommandSent;

        /// <summary>
        /// Counts failed Locate scans; reset to 0 whenever a port shows up that was not in the
        /// previous scan.
        /// </summary>
        private int _failedAttemptsSinceLastPortChange;

        private DateTime? _lastDeviceUpdate;

        private int _power;
        private int _cadence;
        private int _speed;
        private int _heartRate;
        private double _rrc;
        private int _calibrated;
        private bool _cadenceConnected;
        private bool _heartRateConnected;
        private CompuTrainerMode _mode = DefaultMode;
        private int _load = DefaultLoad;
        private int _gradient = DefaultGradient;
        /// <summary>
        /// Starts at None so the first frame reporting no buttons publishes nothing.
        /// </summary>
        private int _lastButtonsPressed = (int)CompuTrainerButton.None;

        private List<string> _previousDetectedPorts = new List<string>();

        /// <summary>
        /// Reported as the status field of every DATA message.
        /// </summary>
        private int _status = (int)CompuTrainerStatus.Running;

        /// <summary>
        /// Type codes carried in bits 3 to 6 of byte 4 of a frame.
        /// </summary>
        private enum CompuTrainerTelemetryType
        {
            Speed = 1,
            Power = 2,
            HeartRate = 3,
            Cadence = 6,
            Rrc = 9,
            Sensor = 11
        }

        /// <summary>
        /// Bit flags; one frame can report several buttons at once.
        /// </summary>
        private enum CompuTrainerButton
        {
            Reset = 1,
            F1 = 2,
            F3 = 4,
            Plus = 8,
            F2 = 16,
            Minus = 32,
            Sss = 64,
            None = 128
        }

        private enum CompuTrainerStatus
        {
            Stopped = 0,
            Running = 1,
            Paused = 2
        }
        /// <summary>
        /// A plain Subject, so messages are not replayed to late subscribers.
        /// </summary>
        private readonly ISubject<CompuTrainerMessage> _receivedMessage = new Subject<CompuTrainerMessage>();
        public IObservable<CompuTrainerMessage> ReceivedMessage => _receivedMessage;

        /// <summary>
        /// A BehaviorSubject starting at false, so each new subscriber immediately gets the current
        /// availability.
        /// </summary>
        private readonly ISubject<bool> _isAvailableSubject = new BehaviorSubject<bool>(false);
        public IObservable<bool> IsAvailable => _isAvailableSubject;

        public CompuTrainerConnector(IFileLogger fileLogger, IDeviceScheduler deviceScheduler, INativeCompuTrainerConnector compuTrainerConnector)
        {
            _fileLogger = fileLogger;
            _deviceScheduler = deviceScheduler;
            _conn = compuTrainerConnector;
        }

        /// <summary>
        /// Requires a successful Locate first, since it needs _isAvailable and a port.
        /// </summary>
        public void Connect()
        {
            lock (SyncRoot)
            {
                if (_isDisposed)
                {
                    WriteVerboseLog("Attempting to connect when CT connector has been disposed");
                    return;
                }
                if (!_isAvailable || _port == null)
                {
                    WriteLog("Attempting to connect to CompuTrainer when no CT was found");
                    return;
                }

                if (_messageLoopRunning)
                {
                    // It connected between the last Locate and this one
                    return;
                }
                // The loop is started on a task-pool timer firing at once, so Connect returns
                // without blocking on the read loop. The flag is checked again in the callback so
                // two queued starts cannot run two loops.
                Observable.Timer(TimeSpan.Zero, _deviceScheduler.GetTaskPoolScheduler()).Subscribe((_) =>
                {
                    if(!_messageLoopRunning)
                    {
                        _messageLoopRunning = true;
                        MessageLoop();
                    }
                });

                // Published on every Connect that passes the checks above, before the loop has
                // actually started.
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerConnectedResponse + _port + "|0|0|0|" // firmware not implemented
                });
            }
        }

        public bool Locate()
        {
            // This check runs before the lock is taken; the flag is set and cleared inside it, and
            // every return path below clears it again.
            if (_locationAttemptInProgress)
            {
                WriteVerboseLog("Location attempt currently in progress");
                return false;
            }
            lock (SyncRoot)
            {
                if (_isDisposed)
                {
                    WriteVerboseLog("CT connector has been disposed");
                    return false;
                }
                _locationAttemptInProgress = true;

                // Already connected
                if (_isAvailable && _port != null)
                {
                    WriteVerboseLog("CompuTrainer connected, skipping Locate");
                    _locationAttemptInProgress = false;
                    return true;
                }

                var possiblePorts = _conn.GetPossiblePorts();

                // With no candidate ports, the empty list is still stored so that the next
                // non-empty scan counts as a new port.
                if (!_isAvailable && possiblePorts.Count == 0)
                {
                    WriteVerboseLog("No possible CompuTrainer found");
                    _locationAttemptInProgress = false;
                    _previousDetectedPorts = possiblePorts;
                    return false;
                }

                // New port found
                if (possiblePorts.Except(_previousDetectedPorts).Count() > 0)
                {
                    WriteLog("New port found; resetting Max CompuTrainer connection attempts");
                    _failedAttemptsSinceLastPortChange = 0;
                }
                _previousDetectedPorts = possiblePorts;


                // Done trying to auto-connect
                if (_failedAttemptsSinceLastPortChange >= MaxFailedAttempts)
                {
                    // The counter keeps increasing past the limit, so this message is logged only
                    // once, at exactly 10.
                    if (_failedAttemptsSinceLastPortChange == MaxFailedAttempts)
                    {
                        WriteLog("Max CompuTrainer connection attempts have been tried");
                    }
                    _failedAttemptsSinceLastPortChange++;
                    _locationAttemptInProgress = false;
                    return false;
                }

                // Already connected; device disconnected kind of fast
                if (_isAvailable && possiblePorts.Count == 0)
                {
                    WriteVerboseLog("CompuTrainer was found, now lost");
                    _locationAttemptInProgress = false;
                    _port = null;
                    SetLostDevice();
                    return false;
                }

                // Check for possible ports
                _port = null;
                WriteVerboseLog("Possible CompuTrainer found at " + string.Join(" | ", possiblePorts));
                foreach (string possiblePort in possiblePorts)
                {
                    if (ConnectToPort(possiblePort))
                    {
                        WriteVerboseLog("Connected to CompuTrainer on port " + possiblePort);

                        _port = possiblePort;

                        SetFoundDevice();

                        break;
                    }
                    WriteVerboseLog("Failed to connect CompuTrainer to port " + possiblePort);
                    // The native connector is disposed before the next candidate port is opened.
                    _conn?.Dispose();
                }

                // Port is null if it doesn't find anything
                if (_port == null)
                {
                    // A full scan with no handshake counts as one failed attempt toward
                    // MaxFailedAttempts.
                    _failedAttemptsSinceLastPortChange++;
                    _locationAttemptInProgress = false;
                    return false;
                }

                _locationAttemptInProgress = false;
                return true;
            }
        }

        public void Dispose()
        {
            // Closing runs on a separate task, so Dispose returns before the port is closed.
            Task.Factory.StartNew(() =>
            {
                CloseConnection();
            });
        }

        private void CloseConnection()
        {
            lock (SyncRoot)
            {
                // Makes closing idempotent, so repeated Dispose calls are harmless.
                if (_isDisposed)
                {
                    // We've already exited a previous message
                    return;
                }

                WriteVerboseLog("Disposing CompuTrainerConnector");

                _isDisposed = true;
                _conn?.Dispose();
                // Clearing availability also ends MessageLoop, whose while condition is
                // _isAvailable.
                SetLostDevice();
            }
        }

        /// <summary>
        /// Commands take the form "name value", for example "-setLoad 200". Commands are ignored
        /// until Locate has found a device and after disposal.
        /// </summary>
        public void SendMessage(string command)
        {
            lock (SyncRoot)
            {
                if (!_isAvailable || _isDisposed)
                {
                    // Nothing to do
                    return;
                }
                WriteVerboseLog("SendMessage - command: " + command);
                var commandType = command.Split(' ').First();
                var param = command.Split(' ').Skip(1).FirstOrDefault();
                int? parsedParam = null;

                // A missing or non-numeric value leaves parsedParam null, and -setLoad and
                // -setGradient then do nothing.
                if (param != null && int.TryParse(param, out var valueToSet))
                {
                    parsedParam = valueToSet;
                }

                switch (commandType)
                {
                    case "-setModeErg":
                        // A mode command writes only when the mode changes or no command has
                        // succeeded yet. On a failed write _mode is already switched, so the
                        // heartbeat will keep resending the new mode.
                        if (_mode != CompuTrainerMode.Erg || _initialCommandSent == false)
                        {
                            _mode = CompuTrainerMode.Erg;
                            WriteLog($"Writing Erg command to CT with load {_load}");
                            if (!_conn.Write(CompuTrainerCommand.PrepareErgCommand(_load)))
                            {
                                WriteLog($"Failed to write ERG command to CT");
                                break;
                            }
                            _initialCommandSent = true;
                        }
                        break;
                    case "-setModeSlope":
                        if (_mode != CompuTrainerMode.Slope || _initialCommandSent == false)
                        {
                            _mode = CompuTrainerMode.Slope;
                            WriteLog($"Writing Slope command to CT with gradient {_gradient}");
                            if (!_conn.Write(CompuTrainerCommand.PrepareSlopeCommand(_gradient)))
                            {
                                WriteLog($"Failed to write Slope command to CT");
                                break;
                            }
                            _initialCommandSent = true;
                        }
                        break;
                    case "-setModeCalib":
                        if (_mode != CompuTrainerMode.Calibration || _initialCommandSent == false)
                        {
                            _mode = CompuTrainerMode.Calibration;
                            WriteLog("Writing Calibration command to CT");
                            if (!_conn.Write(CompuTrainerCommand.PrepareCalibrationCommand()))
                            {
                                WriteLog($"Failed to write Calibration command to CT");
                                break;
                            }
                            _initialCommandSent = true;
                        }
                        break;
                    case "-setLoad":
                        if (parsedParam.HasValue)
                        {
                            // The comparison uses the unclamped value, so repeating "-setLoad
                            // 2000" reassigns and rewrites each time, because the stored load is
                            // then 1500.
                            if (_load != parsedParam.Value || _initialCommandSent == false)
                            {
                                _load = parsedParam.Value;

                                // Load is clamped to 50..1500: "-setLoad 10" stores 50 and
                                // "-setLoad 2000" stores 1500.
                                if (_load > 1500)
                                {
                                    _load = 1500;
                                }
                                else if (_load < DefaultLoad)
                                {
                                    _load = DefaultLoad;
                                }

                                // Outside Erg mode the load is only stored; it is sent on the next
                                // -setModeErg or Erg heartbeat.
                                if (_mode == CompuTrainerMode.Erg)
                                {
                                    WriteLog($"Writing Erg command to CT with load {_load}");
                                    if (!_conn.Write(CompuTrainerCommand.PrepareErgCommand(_load)))
                                    {
                                        WriteLog($"Failed to write ERG command to CT");
                                        break;
                                    }
                                    _initialCommandSent = true;
                                }
                            }
                        }
                        break;
                    case "-setGradient":
                        if (parsedParam.HasValue)
                        {
                            if (_gradient != parsedParam.Value || _initialCommandSent == false)
                            {
                                // Gradient is not range-checked and, outside Slope mode, is only
                                // stored for later.
                                _gradient = parsedParam.Value;
                                if (_mode == CompuTrainerMode.Slope)
                                {
                                    WriteLog($"Writing Slope command to CT with gradient {_gradient}");
                                    if (!_conn.Write(CompuTrainerCommand.PrepareSlopeCommand(_gradient)))
                                    {
                                        WriteLog($"Failed to write Slope command to CT");
                                        break;
                                    }
                                    _initialCommandSent = true;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Verbose messages are discarded; only WriteLog reaches the file logger.
        /// </summary>
        private void WriteVerboseLog(string message)
        {
        }

        private void WriteLog(string message)
        {
            _fileLogger.WriteLine(message, Tag);
        }

        private static string GetTimestamp()
        {
            // Local time in the current culture's default format, used as the first field of each
            // message.
            return DateTime.Now.ToString();
        }

        private void SetFoundDevice()
        {
            WriteLog("Found CT device on port " + _port);
            // Set before publishing, so subscribers reacting to FOUND already see the device as
            // available.
            _isAvailable = true;

            _receivedMessage.OnNext(new CompuTrainerMessage
            {
                Data = GetTimestamp() + "|" + CompuTrainerFoundResponse + _port + "|" + "PortFound"
            });
            _isAvailableSubject.OnNext(_isAvailable);
        }
        private void SetLostDevice()
        {
            WriteLog("Lost CT device");
            _isAvailable = false;

            _receivedMessage.OnNext(new CompuTrainerMessage
            {
                Data = CompuTrainerNotFoundResponse
            });
            _isAvailableSubject.OnNext(_isAvailable);
        }

        /// <summary>
        /// Returns true only if the port opens, the greeting is written and exactly the expected
        /// reply comes back; the caller keeps the first port that passes.
        /// </summary>
        private bool ConnectToPort(string portName)
        {
            WriteVerboseLog("Attempting to connect to CompuTrainer on port " + portName);
            if (!_conn.Open(portName))
            {
                WriteVerboseLog("Failed to open serial port");
                return false;
            }

            WriteVerboseLog($"Serial port opened: {portName}");
            _conn.Flush();

            if (!_conn.WriteString(Greeting))
            {
                WriteVerboseLog("Failed to write greeting to serial port");
                return false;
            }

            // Since we can't exactly be sure that this is a CompuTrainer device by name,
            // we perform this handshake with the device.
            var message = _conn.ReadString(Handshake.Length);
            // Reads exactly as many characters as "LinkUp" has, six, and requires an exact match.
            if (message != Handshake)
            {
                WriteVerboseLog("Handshake with device failed");
                return false;
            }
            // Flushes again so the port is cleared before telemetry reading starts.
            _conn.Flush();
            WriteVerboseLog("Handshake with device succeeded");
            return true;
        }
        private void MessageLoop()
        {
            WriteVerboseLog("MessageLoop started");

            var lastHeartbeat = DateTime.Now;
            // Ends when SetLostDevice clears _isAvailable or when disposal is seen.
            while (_isAvailable)
            {
                lock (SyncRoot)
                {
                    if (_isDisposed)
                    {
                        break;
                    }
                    // The continue jumps back to the loop condition, so the heartbeat below is
                    // also skipped until the first command succeeds.
                    if (!_initialCommandSent)
                    {
                        // Cannot until initial command sent
                        continue;
                    }
                    var bytes = ReadDeviceTelemetry();

                    // A full frame always updates the stored values, but a DATA message goes out
                    // only if more than 125 ms have passed since the last one.
                    if (bytes != null && bytes.Length == ResponseLength)
                    {
                        UpdateDeviceTelemetry(bytes);
                        if (!_lastDeviceUpdate.HasValue || DateTime.Now - _lastDeviceUpdate.Value > TelemetryUpdatePeriod)
                        {
                            UpdateAppDevice();
                        }
                    }
                    else if (bytes == null && !_conn.IsConnected)
                    {
                        SetLostDevice();
                    }
                    else if (!_lastDeviceUpdate.HasValue || DateTime.Now - _lastDeviceUpdate.Value > TelemetryUpdatePeriod)
                    {
                        // Open connection but no readable data; send last know value
                        UpdateAppDevice();
                    }
                }
                // Runs outside the lock; with 1000 ms set, the mode command is rewritten a little
                // more than a second apart.
                if (DateTime.Now - lastHeartbeat > DeviceHeartbeatPeriod)
                {
                    SendHeartbeatToDevice();
                    lastHeartbeat = DateTime.Now;
                }
            }
            // Cleared under the lock so a later Connect can start a new loop.
            lock (SyncRoot)
            {
                _messageLoopRunning = false;
            }
            WriteVerboseLog("MessageLoop ended");
        }

        private byte[] ReadDeviceTelemetry()
        {
            // Null is passed through unchanged so MessageLoop can tell a failed read from a short
            // one; partial and empty reads also become null.
            var bytes = _conn.Read(ResponseLength);
            if (bytes == null)
            {
                return null;
            }

            if (bytes.Length != ResponseLength)
            {
                if (bytes.Length != 0)
                {
                    WriteVerboseLog($"Received partial telemetry: {bytes.AsDebugString()}");
                }
                return null;
            }
            return bytes;
        }

        /// <summary>
        /// Each frame updates values and buttons.
        /// </summary>
        private void UpdateDeviceTelemetry(byte[] bytes)
        {
            var telemetry = new CompuTrainerTelemetry(bytes);
            UpdateDeviceTelemetryValues(telemetry);
            UpdateDeviceButtons(telemetry);
        }

        private void UpdateDeviceTelemetryValues(CompuTrainerTelemetry telemetry)
        {
            try
            {
                // A frame carries one value. Types not listed, such as 4, match no case and leave
                // every stored value unchanged.
                switch ((CompuTrainerTelemetryType)telemetry.type)
                {
                    case CompuTrainerTelemetryType.HeartRate:
                        _heartRate = telemetry.value8;
                        break;
                    case CompuTrainerTelemetryType.Power:
                        _power = telemetry.value12;
                        break;
                    case CompuTrainerTelemetryType.Cadence:
                        _cadence = telemetry.value8;
                        break;
                    case CompuTrainerTelemetryType.Speed:
                        // Example: value12 = 1000 gives 1000 * 0.0324 = 32.4, stored as 32.
                        _speed = (int)(telemetry.value12 * 0.0324);
                        break;
                    case CompuTrainerTelemetryType.Rrc:
                        // Bit 0x800 is masked off first. Example: value12 = 0x900 leaves 0x100 =
                        // 256, so rrc = 1.0 and calibrated = 1; value12 = 0x800 leaves 0, so
                        // calibrated = 0.
                        _calibrated = (telemetry.value12 & ~0x800) == 0 ? 0 : 1;
                        _rrc = (telemetry.value12 & ~0x800) / 256.0;
                        break;
                    case CompuTrainerTelemetryType.Sensor:
                        // Bit 0x800 marks a cadence sensor and 0x400 a heart-rate sensor;
                        // UpdateAppDevice reports -1 for a sensor not marked.
                        _cadenceConnected = (telemetry.value12 & 0x800) != 0;
                        _heartRateConnected = (telemetry.value12 & 0x400) != 0;
                        break;
                }
            }
            catch
            {
                WriteVerboseLog($"Unknown telemetry type: {telemetry.type}");
            }
        }

        private void UpdateDeviceButtons(CompuTrainerTelemetry telemetry)
        {
            // Only a change of button state publishes, so a held button produces one message, not
            // one per frame.
            if (telemetry.buttons == _lastButtonsPressed)
            {
                return;
            }

            _lastButtonsPressed = telemetry.buttons;

            // The None bit means no buttons are pressed; releasing a button therefore publishes
            // nothing.
            if ((_lastButtonsPressed & (int)CompuTrainerButton.None) != 0)
            {
                return;
            }

            // Each set bit publishes its own message. Example: buttons = 10 (Plus 8 + F1 2) sends
            // PLUS then F1.
            if ((_lastButtonsPressed & (int)CompuTrainerButton.Plus) != 0)
            {
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerButtonResponse + "PLUS|"
                });
            }

            if ((_lastButtonsPressed & (int)CompuTrainerButton.Minus) != 0)
            {
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerButtonResponse + "MINUS|"
                });
            }

            if ((_lastButtonsPressed & (int)CompuTrainerButton.F1) != 0)
            {
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerButtonResponse + "F1|"
                });
            }

            if ((_lastButtonsPressed & (int)CompuTrainerButton.F2) != 0)
            {
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerButtonResponse + "F2|"
                });
            }

            if ((_lastButtonsPressed & (int)CompuTrainerButton.F3) != 0)
            {
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerButtonResponse + "F3|"
                });
            }

            if ((_lastButtonsPressed & (int)CompuTrainerButton.Reset) != 0)
            {
                _receivedMessage.OnNext(new CompuTrainerMessage
                {
                    Data = GetTimestamp() + "|" + CompuTrainerButtonResponse + "RESET|"
                });
            }
        }

        private void UpdateAppDevice()
        {
            // Field order: power, cadence, heart rate, speed, rrc, calibrated, status, load,
            // gradient. Example: "…|DATA|200|-1|-1|32|1|1|1|50|2|" when neither sensor is reported
            // connected.
            var telemetryString = string.Join("|",
                _power,
                _cadenceConnected ? _cadence : -1,
                _heartRateConnected ? _heartRate : -1,
                _speed,
                _rrc,
                _calibrated,
                _status,
                _load,
                _gradient
                );
            var data = GetTimestamp() + "|" + CompuTrainerDataResponse + telemetryString + "|";

            WriteVerboseLog("OutputDataReceived - " + data);

            _receivedMessage.OnNext(new CompuTrainerMessage
            {
                Data = data
            });

            // Restarts the 125 ms throttle in MessageLoop.
            _lastDeviceUpdate = DateTime.Now;
        }

        private void SendHeartbeatToDevice()
        {
            // Resends whatever mode is current with the stored load or gradient; a write failure
            // is only logged.
            switch (_mode)
            {
                case CompuTrainerMode.Erg:
                    if (!_conn.Write(CompuTrainerCommand.PrepareErgCommand(_load)))
                    {
                        WriteLog($"Failed to write ERG command to CT");
                    }
                    break;
                case CompuTrainerMode.Slope:
                    if (!_conn.Write(CompuTrainerCommand.PrepareSlopeCommand(_gradient)))
                    {
                        WriteLog($"Failed to write Slope command to CT");
                    }
                    break;
                case CompuTrainerMode.Calibration:
                    if (!_conn.Write(CompuTrainerCommand.PrepareCalibrationCommand()))
                    {
                        WriteLog($"Failed to write Calibration command to CT");
                    }

                    break;
            }
        }

        public void Stop()
        {

        }
    }
}
