/*
 * Finds a CompuTrainer on a serial port and drives it through an external CTConsole.exe helper
 * process. Locate calls GetPort, which tests candidate ports with a direct serial handshake in
 * CheckPort. Locate then publishes changes in availability on IsAvailable and status strings on
 * ReceivedMessage. Connect starts the helper with the located port as its argument. Each line the
 * helper prints is pushed to ReceivedMessage, and SendMessage writes commands to the helper's
 * standard input. Connect relies on Locate having set _port, since it passes whatever that field
 * holds, and Stop or Dispose sends a quit command and ends the process.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Windows.CompuTrainer
{
    public class CompuTrainerConnector : ICompuTrainerConnector, IDisposable
    {
        /// <summary>
        /// CheckPort waits for this reply after its handshake write, and the reply's length of six
        /// characters caps how many characters it reads.
        /// </summary>
        private const string CompuTrainerLinkUp = "LinkUp";
        /// <summary>
        /// Locate publishes this on ReceivedMessage when a port is found, mixed in with the
        /// helper's output lines.
        /// </summary>
        private const string CompuTrainerConnectResponse = "PortFound";
        private const string CompuTrainerNotFoundResponse = "PortNotFound";
        static readonly string Tag = typeof(CompuTrainerConnector).Name;

        /// <summary>
        /// This field is static, so every instance shares one helper process, and a Stop on any
        /// instance ends it.
        /// </summary>
        static Process _process;

        /// <summary>
        /// Start, Stop and SendMessage serialize on this lock. Locate and GetPort take no lock.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// This is a BehaviorSubject seeded with false, so each new subscriber at once receives the
        /// current availability.
        /// </summary>
        private readonly System.Reactive.Subjects.ISubject<bool> _isAvailableSubject = new System.Reactive.Subjects.BehaviorSubject<bool>(false);
        private readonly System.Reactive.Subjects.ISubject<CompuTrainerMessage> _receivedMessage = new System.Reactive.Subjects.Subject<CompuTrainerMessage>();

        /// <summary>
        /// This mirrors the last value pushed to _isAvailableSubject, and Locate compares against
        /// it so that events fire only when the state or the port changes.
        /// </summary>
        private bool _isAvailable;
        private string _port;
        /// <summary>
        /// Once an access-denied WMI error sets this, nothing here clears it. Later searches then
        /// skip the WMI query and use the fallback scan.
        /// </summary>
        private bool _isAccessDenied;

        public IObservable<CompuTrainerMessage> ReceivedMessage => _receivedMessage;
        public IObservable<bool> IsAvailable => _isAvailableSubject;
        public IFileLogger FileLogger { get; set; }

        public CompuTrainerConnector(IFileLogger logger)
        {
            FileLogger = logger;
        }

        private void Start(string[] args)
        {
            WriteVerboseLog($"Start - args: ${string.Join(",", args)}");

            lock (_syncRoot)
            {
                // Arguments are passed when at least one is given. Connect passes only the
                // port.
                var startInfo = new ProcessStartInfo
                {
                    FileName = @"CTConsole.exe",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    CreateNoWindow = true,
                    Arguments = args != null && args.Length > 0 ? string.Join(" ", args) : ""
                };

                _process = new Process { StartInfo = startInfo };
                _process.OutputDataReceived += ProcessOutputDataReceived;

                if (!_process.Start())
                {
                    WriteLog("Process start failed");
                    return;
                }

                // Output is read asynchronously only after a successful start. From here on,
                // ProcessOutputDataReceived runs on a background thread for each line.
                _process.BeginOutputReadLine();
                WriteVerboseLog($"Started process {_process.Id} - port: {_port}");
            }
        }

        public void Connect()
        {
            WriteVerboseLog($"Connect - port: {_port}");
            // If Locate never found a port, the array holds a single null, and string.Join turns
            // that into an empty argument string.
            Start(new[] { _port });
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                if (_process == null) return;

                WriteLog($"Stop process {_process?.Id} - port: {_port}");

                try
                {
                    // SendMessage takes the same lock again on this thread, which Monitor allows.
                    // The quit command is written before the exit check and the kill.
                    SendMessage("-quit");
                    if (!_process.HasExited) _process.Kill();
                    _process?.Dispose();
                    _process = null;
                    // An exception anywhere above skips these resets, so _process and _port keep
                    // their values.
                    _port = null;
                }
                catch (Exception ex)
                {
                    WriteVerboseLog(ex.ToString());
                }
            }
        }

        public void SendMessage(string command)
        {
            WriteVerboseLog($"SendMessage - command: {command}");

            lock (_syncRoot)
            {
                // SendMessage does nothing when no helper is running.
                var process = _process;
                if (process == null) return;
                process.StandardInput.WriteLine(command);
            }
        }

        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            WriteVerboseLog($"DataReceived - {e?.Data}");
            // When the output stream ends, Process raises this event with null Data, and that null
            // is published as is.
            _receivedMessage.OnNext(new CompuTrainerMessage { Data = e.Data });
        }

        public bool Locate()
        {
            WriteVerboseLog("Locate");

            // GetPort may run serial handshakes, so this call can block for several read timeouts.
            var port = GetPort();

            // The same device is still on the same port, so nothing is published.
            if (_isAvailable && port != null && (port == _port)) return true;
            // No device before and none now, so nothing is published.
            if (!_isAvailable && port == null) return false;

            if (_isAvailable && port == null)
            {
                _port = null;

                WriteLog("Lost CT device");
                _receivedMessage.OnNext(new CompuTrainerMessage { Data = CompuTrainerNotFoundResponse });
                _isAvailable = false;
                _isAvailableSubject.OnNext(false);
                return false;
            }

            // This is reached when a port appears while the device was unavailable, or when the
            // port name changed, for example from COM3 to COM5. In both cases PortFound and true
            // are published again.
            _port = port;

            WriteLog("Found CT device on port " + _port);
            _isAvailable = true;
            _receivedMessage.OnNext(new CompuTrainerMessage { Data = CompuTrainerConnectResponse });
            _isAvailableSubject.OnNext(true);
            return true;
        }
        
        private string GetPort()
        {
            string port = null;
            var allPortNames = SerialPort.GetPortNames();

            // Fast path: a known device whose port is still listed skips both WMI and the
            // handshake.
            if (_isAvailable && allPortNames.Contains(_port)) return _port;

            var win32Ports = GetWin32Ports();
            // The search goes on only when more port names exist than Win32_SerialPort entries.
            // For example, names COM1 and COM3 against a single entry COM1 gives 2 > 1, so the
            // search proceeds; equal counts return null.
            if (!allPortNames.Any() || allPortNames.Length <= win32Ports.Length) return null;

            if (!_isAccessDenied)
            {
                using (var ManagementSearcher = new ManagementObjectSearcher(@"\\.\ROOT\WMI", "SELECT * FROM MSSerial_PortName"))
                {
                    try
                    {
                        // The chosen port is the first FTDI instance that also answers the
                        // handshake.
                        var portName = ManagementSearcher.Get()
                            .Cast<ManagementBaseObject>()
                            .FirstOrDefault(obj =>
                                obj["InstanceName"].ToString().Contains("FTDI") &&
                                CheckPort(obj["PortName"].ToString()));

                        if (portName != null) port = portName["PortName"].ToString();
                    }
                    catch (ManagementException ex)
                    {
                        // Other ManagementExceptions are dropped without logging, and port stays
                        // null.
                        if (ex.ErrorCode == ManagementStatus.AccessDenied)
                        {
                            // Setting the flag makes the fallback below run within this same call.
                            _isAccessDenied = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"WMI port name locator threw an exception: {ex}");
                    }
                }
            }

            if (_isAccessDenied)
            {
                // Candidates are the names that Win32_SerialPort does not report. COM4 is tried
                // first, then the others in GetPortNames order, each with a handshake.
                var ports = allPortNames.Where(p => !win32Ports.Contains(p)).ToArray();

                if (ports.Contains("COM4") && CheckPort("COM4"))
                    port = "COM4";
                else
                    port = ports.FirstOrDefault(CheckPort);
            }

            return port;
        }

        private string[] GetWin32Ports()
        {
            try
            {
                using (var ManagementSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
                {
                    return ManagementSearcher.Get().Cast<ManagementBaseObject>().Select(obj => obj["DeviceID"].ToString()).ToArray();
                }
            }
            catch (Exception e)
            {
                WriteLog($"WMI locator threw an exception: {e}");
                // With an empty list, every listed name counts as a candidate, and the count test
                // passes whenever any port exists.
                return new string[] { };
            }
        }

        private bool CheckPort(string portName)
        {
            WriteVerboseLog($"CheckPort - port: {portName}");

            try
            {
                // The settings are 2400 baud, 8 data bits, no parity and one stop bit, with DTR
                // and RTS raised. These match NativeCompuTrainerConnector.Open.
                using (var port = new SerialPort(portName, 2400, Parity.None, 8, StopBits.One))
                {
                    port.DtrEnable = true;
                    port.RtsEnable = true;
                    port.Open();

                    // The timeouts are set after Open. A silent port makes ReadChar throw after
                    // 500 ms, and the catch returns false.
                    port.ReadTimeout = SerialConfiguration.ReadTimeout;
                    port.WriteTimeout = SerialConfiguration.WriteTimeout;

                    port.WriteLine("RacerMate");
                    var result = "";
                    do
                    {
                        var i = port.ReadChar();
                        var c = (char)i;
                        result += c;
                        // For example, a reply of "xLinkUp" never equals the target and fails at
                        // its seventh character.
                        if (result.Length > CompuTrainerLinkUp.Length)
                            return false;
                    }
                    while (!result.Equals(CompuTrainerLinkUp));
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failure is inconsequential (except for the logging, which helps greatly in troubleshooting)

                if (ex.Message.Contains("The parameter is incorrect.") || ex.Message.Contains("Access to the port"))
                {
                    // this is an expected condition if another device is using the port or there's nothing plugged in
                    WriteVerboseLog($"CheckPort - exception: {ex.Message}");
                }
                else
                {
                    // this is something unexpected, log it at the level above
                    WriteLog($"CheckPort - exception: {ex.Message}");
                }

                return false;
            }
        }

        private void WriteVerboseLog(string message)
        {
        }

        private void WriteLog(string message)
        {
            FileLogger.WriteLine(message, Tag);
        }

        public void Dispose()
        {
            WriteVerboseLog($"Dispose process {_process?.Id} - port: {_port}");
            Stop();
        }

        /// <summary>
        /// Both serial timeouts are 500 milliseconds.
        /// </summary>
        private static class SerialConfiguration
        {
            public const int ReadTimeout = 500;
            public const int WriteTimeout = 500;
        }
    }
}
