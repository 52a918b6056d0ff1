/*
 * Drives a macOS serial device through native calls into libSerialPort.dylib. The connector keeps
 * the open file descriptor and the terminal settings struct between calls. Open stores the
 * descriptor and lets the native call fill _termios, Read, Write and Flush use that descriptor,
 * and Dispose closes it with the same settings struct and then resets both fields. A read that
 * returns SerialPortLost disposes the connection, so IsConnected becomes false until Open is
 * called again.
 */
using System;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Text;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using System.Collections.Generic;
using System.IO;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Mac.CompuTrainer
{
    public class NativeCompuTrainerConnector : INativeCompuTrainerConnector
    {
        /// <summary>
        /// P/Invoke bindings. TermIOs is passed by ref, so the struct that openSerialPort fills is
        /// the one later given to closeSerialPort.
        /// </summary>
        private static class LibSerialPort
        {
            /// <summary>
            /// Read disposes the connection when the native read returns this value.
            /// </summary>
            public const long SerialPortLost = -1;
            public const long MinSerialPortError = -5;

            [DllImport("libSerialPort.dylib", EntryPoint = "closeSerialPort")]
            public static extern void closeSerialPort(int fileDescriptor, bool drain, ref TermIOs originalTermIOs);

            [DllImport("libSerialPort.dylib", EntryPoint = "openSerialPort")]
            public static extern int openSerialPort(string bsdPath, ref TermIOs originalTermIOs);

            [DllImport("libSerialPort.dylib", EntryPoint = "writeSerialPort")]
            public static extern long writeSerialPort(int fileDescriptor, byte[] byteBuffer, uint bufferSize);

            [DllImport("libSerialPort.dylib", EntryPoint = "readSerialPort")]
            public static extern long readSerialPort(int fileDescriptor, [Out] byte[] byteBuffer, uint bufferSize);

            [DllImport("libSerialPort.dylib", EntryPoint = "flushSerialPort")]
            public static extern void flushSerialPort(int fileDescriptor);

            public struct TermIOs
            {
                /// <summary>
                /// ByValArray puts twelve UInt32 values inline in the struct when it is marshaled,
                /// instead of passing a pointer.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] private UInt32[] c_cc;
                private UInt32 c_cflag;
                private UInt32 c_iflag;
                private UInt32 c_lflag;
                private UInt32 c_oflag;
                private UInt32 c_ispeed;
                private UInt32 c_ospeed;
            }
        }

        private readonly IFileLogger _fileLogger;
        private LibSerialPort.TermIOs _termios;
        /// <summary>
        /// Null before Open and after Dispose. After a failed Open it holds the negative value that
        /// the native open returned.
        /// </summary>
        private int? _fileDescriptor;

        public NativeCompuTrainerConnector(IFileLogger fileLogger)
        {
            _fileLogger = fileLogger;
        }

        /// <summary>
        /// Values from -5 through -1 count as failure codes. Any other value counts as connected:
        /// -1 is not connected, while 3 and -6 are both connected.
        /// </summary>
        public bool IsConnected => _fileDescriptor != null && (_fileDescriptor.Value < -5 || _fileDescriptor.Value >= 0);

        public long? LastReadResult { get; private set; }

        /// <summary>
        /// Returns true without reopening whenever a port is already connected, even if portName is
        /// a different port. After a failed open the stored code makes IsConnected false, so the
        /// next call tries again.
        /// </summary>
        public bool Open(string portName)
        {
            try
            {
                if (IsConnected)
                {
                    WriteLog("Port already connected: " + portName);
                    return true;
                }

                WriteLog("Opening port: " + portName);
                _fileDescriptor = LibSerialPort.openSerialPort(portName, ref _termios);
                WriteLog($"Opening port {portName} {(IsConnected ? "succeeded" : "failed")}. File descriptor value: {_fileDescriptor}");
                return IsConnected;
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
                return false;
            }
        }

        public byte[] Read(int readBufferSize)
        {
            try
            {
                // Only null is checked here, not IsConnected, so an error code left by a failed
                // Open is passed to the native read.
                if (_fileDescriptor == null)
                {
                    return null;
                }
                var readBytes = new byte[readBufferSize];
                var result = LibSerialPort.readSerialPort(_fileDescriptor.Value, readBytes, (uint) readBufferSize);
                // Zero or a negative result returns null; only SerialPortLost also closes the
                // connection.
                if (result < 1)
                {
                    WriteLog($"Failed to read from serial port; result was {result}");
                    if (result == LibSerialPort.SerialPortLost)
                    {
                        Dispose();
                    }
                    return null;
                }

                // Trims the buffer to the bytes actually read. For example, a 64-byte buffer with
                // a result of 10 returns a 10-byte array.
                Array.Resize(ref readBytes, (int) Math.Min(result, readBufferSize));
                return readBytes;
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
                return null;
            }
        }

        public string ReadString(int readBufferSize)
        {
            var readBytes = Read(readBufferSize);
            // ASCII decoding with .NET's default fallback turns any byte above 0x7F into '?'.
            return readBytes == null ? null : Encoding.ASCII.GetString(readBytes);
        }

        public bool Write(byte[] bytes)
        {
            try
            {
                // With no descriptor, or when an exception is caught, the method returns false. A
                // positive count smaller than the buffer length still counts as success.
                if (_fileDescriptor == null)
                {
                    return false;
                }

                // Only a positive result is reported as success; zero or a negative error code is failure.
                return LibSerialPort.writeSerialPort(_fileDescriptor.Value, bytes, (uint) bytes.Length) > 0;
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
                return false;
            }
        }

        public bool WriteString(string message)
        {
            // Characters outside ASCII are encoded as '?' before writing.
            var bytes = Encoding.ASCII.GetBytes(message);
            return Write(bytes);
        }

        public void Flush()
        {
            try
            {
                // There is no null check here. With no descriptor, .Value throws
                // InvalidOperationException, which is caught and logged.
                LibSerialPort.flushSerialPort(_fileDescriptor.Value);
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
            }
        }

        public void Dispose()
        {
            try
            {
                if (IsConnected)
                {
                    // Closes with drain set to true and hands back the settings struct filled by
                    // Open. Errors from closing are ignored.
                    LibSerialPort.closeSerialPort(_fileDescriptor.Value, true, ref _termios);
                }
            }
            catch
            {
            }
            finally
            {
                // Always clears both fields, so a later Open starts with a fresh descriptor and
                // settings.
                _fileDescriptor = null;
                _termios = new LibSerialPort.TermIOs();
            }
        }

        public List<string> GetPossiblePorts()
        {
            var ports = new List<string>();
            try
            {
                // Lists /dev/cu.usbserial-* paths and drops any whose name contains "bluetooth" in
                // any letter case. On an error it logs and returns the ports gathered so far.
                var devices = Directory.GetFiles("/dev/", "cu.usbserial-*");
                foreach (var dev in devices)
                {
                    if (!dev.ToLowerInvariant().Contains("bluetooth"))
                    {
                        ports.Add(dev);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("NativeCompuTrainerConnector\t" + e);
            }

            return ports;
        }

        private void WriteLog(string message)
        {
            _fileLogger.WriteLine(message, "NativeCompuTrainerConnector");
        }
    }
}
