/*
 * Event data for a received attribute value, holding the connection number, attribute handle, type
 * byte and raw value bytes. The value array is stored by reference, not copied, and every property
 * can be reassigned after construction.
 */
using System;

namespace ElneTia.Devices.Platform.Bluegiga.Interfaces
{
    public class AttributeValueEventArgs : EventArgs, IAttributeValueEventArgs
    {
        public AttributeValueEventArgs(byte connection, ushort attHandle, byte type, byte[] value)
        {
            Connection = connection;
            AttHandle = attHandle;
            Type = type;
            Value = value;
        }

        public byte Connection { get; set; }
        public ushort AttHandle { get; set; }
        public byte Type { get; set; }
        public byte[] Value { get; set; }
    }
}
