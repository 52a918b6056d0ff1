// Part of the BGLib stand-in (see BGLib.cs): the event messages' arguments. The fields the project
// reads are decoded from the payload at their BGAPI offsets; the others carry nothing.
using System;
using static Bluegiga.BGLib;

namespace Bluegiga.BLE.Events.ATTClient
{
    public class AttributeFoundEventArgs : EventArgs
    {
        public readonly byte connection;
        public AttributeFoundEventArgs(byte[] p) { connection = p[0]; }
    }
    public class AttributeValueEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort atthandle; public readonly byte type; public readonly byte[] value;
        public AttributeValueEventArgs(byte[] p) { connection = p[0]; atthandle = U16(p, 1); type = p[3]; value = Array8(p, 4); }
    }
    public class FindInformationFoundEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort chrhandle; public readonly byte[] uuid;
        public FindInformationFoundEventArgs(byte[] p) { connection = p[0]; chrhandle = U16(p, 1); uuid = Array8(p, 3); }
    }
    public class GroupFoundEventArgs : EventArgs
    {
        public readonly byte connection;
        public GroupFoundEventArgs(byte[] p) { connection = p[0]; }
    }
    public class IndicatedEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort attrhandle;
        public IndicatedEventArgs(byte[] p) { connection = p[0]; attrhandle = U16(p, 1); }
    }
    public class ProcedureCompletedEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort result;
        public ProcedureCompletedEventArgs(byte[] p) { connection = p[0]; result = U16(p, 1); }
    }
    public class ReadMultipleResponseEventArgs : EventArgs
    {
        public readonly byte connection;
        public ReadMultipleResponseEventArgs(byte[] p) { connection = p[0]; }
    }
}

namespace Bluegiga.BLE.Events.Attributes
{
    public class StatusEventArgs : EventArgs
    {
        public readonly ushort handle; public readonly byte flags;
        public StatusEventArgs(byte[] p) { handle = U16(p, 0); flags = p[2]; }
    }
    public class UserReadRequestEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort handle;
        public UserReadRequestEventArgs(byte[] p) { connection = p[0]; handle = U16(p, 1); }
    }
    public class ValueEventArgs : EventArgs
    {
        public readonly byte connection; public readonly byte reason; public readonly ushort handle;
        public ValueEventArgs(byte[] p) { connection = p[0]; reason = p[1]; handle = U16(p, 2); }
    }
}

namespace Bluegiga.BLE.Events.Connection
{
    public class DisconnectedEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort reason;
        public DisconnectedEventArgs(byte[] p) { connection = p[0]; reason = U16(p, 1); }
    }
    public class FeatureIndEventArgs : EventArgs
    {
        public readonly byte connection;
        public FeatureIndEventArgs(byte[] p) { connection = p[0]; }
    }
    public class RawRXEventArgs : EventArgs { }
    public class StatusEventArgs : EventArgs
    {
        public readonly byte connection; public readonly byte flags; public readonly byte[] address; public readonly ushort conn_interval;
        public StatusEventArgs(byte[] p) { connection = p[0]; flags = p[1]; address = p[2..8]; conn_interval = U16(p, 9); }
    }
    public class VersionIndEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Events.DFU
{
    public class BootEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Events.Flash
{
    public class PSKeyEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Events.GAP
{
    public class ModeChangedEventArgs : EventArgs
    {
        public readonly byte discover; public readonly byte connect;
        public ModeChangedEventArgs(byte[] p) { discover = p[0]; connect = p[1]; }
    }
    public class ScanResponseEventArgs : EventArgs
    {
        public readonly sbyte rssi; public readonly byte packet_type; public readonly byte[] sender; public readonly byte address_type; public readonly byte[] data;
        public ScanResponseEventArgs(byte[] p) { rssi = (sbyte)p[0]; packet_type = p[1]; sender = p[2..8]; address_type = p[8]; data = Array8(p, 10); }
    }
}

namespace Bluegiga.BLE.Events.Hardware
{
    public class ADCResultEventArgs : EventArgs { }
    public class AnalogComparatorStatusEventArgs : EventArgs { }
    public class IOPortStatusEventArgs : EventArgs { }
    public class SoftTimerEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Events.SM
{
    public class BondStatusEventArgs : EventArgs { }
    public class BondingFailEventArgs : EventArgs { }
    public class PasskeyDisplayEventArgs : EventArgs { }
    public class PasskeyRequestEventArgs : EventArgs { }
    public class SMPDataEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Events.System
{
    /// <summary>
    /// Empty here, unlike the real boot event arguments, which carry the dongle's version numbers;
    /// the parser in BGLib.cs never raises a boot event.
    /// </summary>
    public class BootEventArgs : EventArgs { }
    public class DebugEventArgs : EventArgs { }
    public class EndpointWatermarkRXEventArgs : EventArgs { }
    public class EndpointWatermarkTXEventArgs : EventArgs { }
    public class NoLicenseKeyEventArgs : EventArgs { }
    public class ProtocolErrorEventArgs : EventArgs
    {
        public readonly ushort reason;
        public ProtocolErrorEventArgs(byte[] p) { reason = U16(p, 0); }
    }
    public class ScriptFailureEventArgs : EventArgs { }
}
