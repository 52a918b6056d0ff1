/*
 * Stub INativeCompuTrainerConnector that never connects: it reports not connected, lists no ports,
 * and rejects every open, read or write with NotSupportedException.
 */
using System.Collections.Generic;
using System.Reactive;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.CompuTrainer.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Embedded.Mac
{
    public class StubNativeCompuTrainerConnector : INativeCompuTrainerConnector
    {
        public bool IsConnected => false;

        public void Dispose()
        {

        }

        public void Flush()
        {

        }

        /// <summary>
        /// Returns a new empty list, so code that offers ports from this list finds none and has
        /// nothing to pass to Open.
        /// </summary>
        public List<string> GetPossiblePorts()
        {
            return new List<string>();
        }

        /// <summary>
        /// Open, Read, ReadString, Write and WriteString all throw instead of returning false, so
        /// callers must not reach them through this stub.
        /// </summary>
        public bool Open(string portName)
        {
            throw new System.NotSupportedException();
        }

        public byte[] Read(int readBufferSize)
        {
            throw new System.NotSupportedException();
        }
        
        public string ReadString(int readBufferSize)
        {
            throw new System.NotSupportedException();
        }
        
        public bool Write(byte[] bytes)
        {
            throw new System.NotSupportedException();
        }

        public bool WriteString(string message)
        {
            throw new System.NotSupportedException();
        }
    }
}
