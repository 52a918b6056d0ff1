/*
 * Event data pairing a connection number with its signed RSSI reading; both fields are readonly
 * once constructed.
 */
using System;

namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public class GetRssiEventArgs : EventArgs
    {
        public readonly byte Connection;
        public readonly sbyte Rssi;

        public GetRssiEventArgs(byte connection, sbyte rssi)
        {
            Connection = connection;
            Rssi = rssi;
        }
    }
}
