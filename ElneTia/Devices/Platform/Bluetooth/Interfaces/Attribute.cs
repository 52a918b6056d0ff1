/*
 * Holds a received value as IAttribute, storing the given array reference as is.
 */
using System;

namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public class Attribute : IAttribute
    {
        public Attribute(byte[] value)
        {
            Value = value;
        }
        
        public byte[] Value { get; }
    }
}
