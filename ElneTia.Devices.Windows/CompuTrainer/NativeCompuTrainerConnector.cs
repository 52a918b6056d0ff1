/*
 * Talks to a CompuTrainer over a SerialPort this class owns directly, offering raw byte reads and
 * writes plus ASCII string forms of each. Open creates and opens the port at 2400 baud. Write and
 * Read use that port, and a timeout or I/O error in either disposes it, so IsConnected turns false
 * and the next Open builds a new one. GetPossiblePorts gathers candidate port names from
 * SerialPort and WMI without testing any of them.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Windows.CompuTrainer
{
    public class NativeCompuTrainerConnector : INativeCompuTrainerConnector, IDisposable
    {
        private const int ReadTimeout = 500;
        private const int WriteTimeout = 500;

        private readonly IFileLogger _fileLogger;
        /// <summary>
        /// Once an access-denied WMI error sets this, nothing here clears it. Later calls then skip
        /// the MSSerial_PortName query.
        /// </summary>
        private bool _wmiPortsAccessDenied;
        private SerialPort _serialPort;

        public NativeCompuTrainerConnector(
            IFileLogger fileLogger
            )
        {
            _fileLogger = fileLogger;
        }

        #region INativeCompuTrainerConnector
        /// <summary>
        /// This is false before Open, after Dispose, and after a failed Open that left an unopened
        /// port object.
        /// </summary>
        public bool IsConnected => _serialPort != null && _serialPort.IsOpen;

        public void Dispose()
        {
            try
            {
                // Close is called only on an open port, but Dispose below runs either way.
                if (IsConnected)
                {
                    _serialPort.Close();
                }

                _serialPort?.Dispose();

            }
            catch
            {
                // we dont even know if the port is open and if it is still used by someone else
                // in case it's used by someone else, Close() would throw an exception
                // thus we wrap it in try/catch for now and skip any exceptions
            }
            finally
            {
                // The finally block nulls the port even when Close throws, so a second Dispose
                // finds null and does nothing.
                _serialPort = null;
            }
        }

        public bool Open(string portName)
        {
            try
            {
                // When a port is already open, Open returns true without checking portName, so a
                // call for another port keeps the current one.
                if (IsConnected)
                {
                    return true;
                }

                // FTDI USB Serial Adapter
                _serialPort = new SerialPort(portName, 2400, Parity.None, 8, StopBits.One)
                {
                    DtrEnable = true,
                    RtsEnable = true
                };

                _serialPort.Open();

                // The timeouts are applied after Open. They make Read and Write throw
                // TimeoutException after 500 ms.
                _serialPort.ReadTimeout = ReadTimeout;
                _serialPort.WriteTimeout = WriteTimeout;

                return _serialPort.IsOpen;
            }
            catch (UnauthorizedAccessException)
            {
                // Failure is inconsequential (except for the logging, which helps greatly in troubleshooting)
                return false;
            }
            catch (System.IO.IOException ex)
            {
                // An IOException saying the port does not exist is expected and not logged. Any
                // other I/O error is logged, and both cases return false.
                if (!ex.Message.ToLowerInvariant().Contains("does not exist"))
                {
                    WriteLog(ex.ToString());
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
                return false;
            }
        }

        public bool Write(byte[] bytes)
        {
            try
            {
                // Before Open or after Dispose, _serialPort is null. The resulting
                // NullReferenceException reaches the last catch, which logs it, returns false and
                // disposes nothing.
                _serialPort.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (TimeoutException)
            {
                // After a timeout or I/O error the port is gone, and the caller must call Open
                // again.
                Dispose();
                return false;
            }
            catch (System.IO.IOException)
            {
                Dispose();
                return false;
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
                return false;
            }
        }

        public bool WriteString(string message)
        {
            return Write(Encoding.ASCII.GetBytes(message));
        }

        public byte[] Read(int readBufferSize)
        {
            try
            {
                var readBuffer = new byte[readBufferSize];
                var read = 0;

                // Each call reads exactly one byte into the next slot and blocks until that byte
                // arrives or the timeout throws. For example, size 4 makes four calls, and read
                // ends at 4.
                for (var i = 0; i < readBufferSize; i++)
                {
                    read += _serialPort.Read(readBuffer, i, 1);
                }

                // This branch is reached only with size 0, where the loop is skipped: the method
                // logs, disposes the port and returns null. A negative size throws when the array
                // is created, and the last catch logs it and returns null while keeping the port.
                if (read < 1)
                {
                    WriteLog($"Failed to read from serial port; result was {read}");
                    Dispose();
                    return null;
                }

                return readBuffer;
            }
            catch (TimeoutException)
            {
                Dispose();
                return null;
            }
            catch (System.IO.IOException)
            {
                Dispose();
                return null;
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
                return null;
            }
        }

        public string ReadString(int readBufferSize)
        {
            var bytes = Read(readBufferSize);
            if (bytes != null)
            {
                // Encoding.ASCII decodes any byte above 127 as '?'.
                return Encoding.ASCII.GetString(bytes);
            }
            return null;
        }

        public void Flush()
        {
            try
            {
                // Both driver buffers are emptied. On a null port the exception is logged and
                // nothing else happens.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
            }
        }

        public List<string> GetPossiblePorts()
        {
            // The result starts with every system port name, so Win32 ports are included, and any
            // WMI findings are appended after them.
            var allPortNames = SerialPort.GetPortNames().ToList();

            try
            {
                var win32Ports = new List<string>();
                using (var managementSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
                {
                    win32Ports = managementSearcher.Get().Cast<ManagementBaseObject>().Select(obj => obj["DeviceID"].ToString()).ToList();
                }

                // This uses the same count test as CompuTrainerConnector.GetPort. When no port
                // name exceeds the Win32_SerialPort count, the result is an empty list.
                if (!allPortNames.Any() || allPortNames.Count <= win32Ports.Count) return new List<string>();

                if (!_wmiPortsAccessDenied)
                {
                    using (var managementSearcher = new ManagementObjectSearcher(@"\\.\ROOT\WMI", "SELECT * FROM MSSerial_PortName"))
                    {
                        try
                        {
                            // The FTDI instance is taken without any handshake. If its port name
                            // is already in the list, that name appears twice.
                            var portName = managementSearcher.Get()
                                .Cast<ManagementBaseObject>()
                                .FirstOrDefault(obj => obj["InstanceName"].ToString().Contains("FTDI"));

                            if (portName != null) allPortNames.Add(portName["PortName"].ToString());
                        }
                        catch (ManagementException ex)
                        {
                            if (ex.ErrorCode == ManagementStatus.AccessDenied)
                            {
                                // Setting the flag makes the fallback below run within this same
                                // call.
                                _wmiPortsAccessDenied = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog($"WMI port name locator threw an exception: {ex}");
                        }
                    }
                }

                if (_wmiPortsAccessDenied)
                {
                    var ports = allPortNames.Where(p => !win32Ports.Contains(p)).ToList();

                    // Candidates are appended rather than substituted, so each one appears twice
                    // in the result.
                    if (ports.Contains("COM4"))
                        allPortNames.Add("COM4");
                    else
                        allPortNames.AddRange(ports);
                }
            }
            catch (Exception ex)
            {
                // If, for example, the Win32_SerialPort query fails, the list is returned as built
                // so far, which may be the full unfiltered system list.
                WriteLog($"GetPossiblePorts() threw an exception: {ex}");
            }

            return allPortNames;
        }
        #endregion

        private void WriteLog(string message)
        {
            _fileLogger.WriteLine(message, nameof(NativeCompuTrainerConnector));
        }
    }
}
