/*
 * Disposable port connector: choose a name from GetPossiblePorts, Open it, then exchange bytes or
 * strings and Flush; Open and both writes return a bool.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Devices.Platform.CompuTrainer.Interfaces
{
    public interface INativeCompuTrainerConnector : IDisposable
    {
        bool IsConnected { get; }
        bool Open(string portName);

        bool Write(byte[] bytes);
        bool WriteString(string message);

        byte[] Read(int readBufferSize);
        string ReadString(int readBufferSize);

        void Flush();

        List<string> GetPossiblePorts();
    }
}
