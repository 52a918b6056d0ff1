// Part of the BGLib stand-in (see BGLib.cs): the command responses' arguments. The fields the project
// reads are decoded from the payload at their BGAPI offsets; the others carry nothing.
using System;
using static Bluegiga.BGLib;

namespace Bluegiga.BLE.Responses.ATTClient
{
    /// <summary>The ATT client responses that carry a connection byte, then a uint16 result.</summary>
    public abstract class ConnectionResultEventArgs : EventArgs
    {
        public readonly byte connection; public readonly ushort result;
        protected ConnectionResultEventArgs(byte[] p) { connection = p[0]; result = U16(p, 1); }
    }
    public class AttributeWriteEventArgs : ConnectionResultEventArgs { public AttributeWriteEventArgs(byte[] p) : base(p) { } }
    public class ExecuteWriteEventArgs : ConnectionResultEventArgs { public ExecuteWriteEventArgs(byte[] p) : base(p) { } }
    public class FindByTypeValueEventArgs : ConnectionResultEventArgs { public FindByTypeValueEventArgs(byte[] p) : base(p) { } }
    public class FindInformationEventArgs : ConnectionResultEventArgs { public FindInformationEventArgs(byte[] p) : base(p) { } }
    public class IndicateConfirmEventArgs : EventArgs
    {
        public readonly ushort result;
        public IndicateConfirmEventArgs(byte[] p) { result = U16(p, 0); }
    }
    public class PrepareWriteEventArgs : ConnectionResultEventArgs { public PrepareWriteEventArgs(byte[] p) : base(p) { } }
    public class ReadByGroupTypeEventArgs : ConnectionResultEventArgs { public ReadByGroupTypeEventArgs(byte[] p) : base(p) { } }
    public class ReadByHandleEventArgs : ConnectionResultEventArgs { public ReadByHandleEventArgs(byte[] p) : base(p) { } }
    public class ReadByTypeEventArgs : ConnectionResultEventArgs { public ReadByTypeEventArgs(byte[] p) : base(p) { } }
    public class ReadLongEventArgs : ConnectionResultEventArgs { public ReadLongEventArgs(byte[] p) : base(p) { } }
    public class ReadMultipleEventArgs : ConnectionResultEventArgs { public ReadMultipleEventArgs(byte[] p) : base(p) { } }
    public class WriteCommandEventArgs : ConnectionResultEventArgs { public WriteCommandEventArgs(byte[] p) : base(p) { } }
}

namespace Bluegiga.BLE.Responses.Attributes
{
    public class ReadEventArgs : EventArgs
    {
        public readonly ushort handle; public readonly ushort result;
        /// <summary>
        /// Only handle (bytes 0 and 1) and result (bytes 4 and 5) are read here. The BGAPI response
        /// also carries an offset at bytes 2 and 3, the attribute type and the value. The library's
        /// class exposes all of these, and this stub drops them.
        /// </summary>
        public ReadEventArgs(byte[] p) { handle = U16(p, 0); result = U16(p, 4); }
    }
    public class ReadTypeEventArgs : EventArgs
    {
        public readonly ushort handle; public readonly ushort result;
        /// <summary>
        /// The value that follows the result in the BGAPI response is not exposed here, unlike in
        /// the library's class.
        /// </summary>
        public ReadTypeEventArgs(byte[] p) { handle = U16(p, 0); result = U16(p, 2); }
    }
    public class SendEventArgs : EventArgs
    {
        public readonly ushort result;
        public SendEventArgs(byte[] p) { result = U16(p, 0); }
    }
    public class UserReadResponseEventArgs : EventArgs { }
    public class UserWriteResponseEventArgs : EventArgs { }
    public class WriteEventArgs : EventArgs
    {
        public readonly ushort result;
        public WriteEventArgs(byte[] p) { result = U16(p, 0); }
    }
}

namespace Bluegiga.BLE.Responses.Connection
{
    /// <summary>
    /// Both channel-map classes are empty in this stub. In the library they carry the connection
    /// and, respectively, the map or the result.
    /// </summary>
    public class ChannelMapGetEventArgs : EventArgs { }
    public class ChannelMapSetEventArgs : EventArgs { }
    public class DisconnectEventArgs : ATTClient.ConnectionResultEventArgs { public DisconnectEventArgs(byte[] p) : base(p) { } }
    public class FeaturesGetEventArgs : ATTClient.ConnectionResultEventArgs { public FeaturesGetEventArgs(byte[] p) : base(p) { } }
    public class GetRssiEventArgs : EventArgs
    {
        public readonly byte connection; public readonly sbyte rssi;
        public GetRssiEventArgs(byte[] p) { connection = p[0]; rssi = (sbyte)p[1]; }
    }
    public class GetStatusEventArgs : EventArgs
    {
        public readonly byte connection;
        public GetStatusEventArgs(byte[] p) { connection = p[0]; }
    }
    public class RawTXEventArgs : EventArgs
    {
        public readonly byte connection;
        public RawTXEventArgs(byte[] p) { connection = p[0]; }
    }
    public class UpdateEventArgs : ATTClient.ConnectionResultEventArgs { public UpdateEventArgs(byte[] p) : base(p) { } }
    public class VersionUpdateEventArgs : ATTClient.ConnectionResultEventArgs { public VersionUpdateEventArgs(byte[] p) : base(p) { } }
}

namespace Bluegiga.BLE.Responses.DFU
{
    public class FlashSetAddressEventArgs : EventArgs { }
    public class FlashUploadEventArgs : EventArgs { }
    public class FlashUploadFinishEventArgs : EventArgs { }
    public class ResetEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Responses.Flash
{
    /// <summary>
    /// These Flash responses carry nothing here. Several in the library, such as ErasePage and
    /// PSSave, carry a result.
    /// </summary>
    public class ErasePageEventArgs : EventArgs { }
    public class PSDefragEventArgs : EventArgs { }
    public class PSDumpEventArgs : EventArgs { }
    public class PSEraseAllEventArgs : EventArgs { }
    public class PSEraseEventArgs : EventArgs { }
    public class PSLoadEventArgs : EventArgs { }
    public class PSSaveEventArgs : EventArgs { }
    public class ReadDataEventArgs : EventArgs { }
    public class WriteDataEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Responses.GAP
{
    /// <summary>The GAP responses that carry only a uint16 result.</summary>
    public abstract class ResultEventArgs : EventArgs
    {
        public readonly ushort result;
        protected ResultEventArgs(byte[] p) { result = U16(p, 0); }
    }
    public class ConnectDirectEventArgs : ResultEventArgs
    {
        public readonly byte connection_handle;
        public ConnectDirectEventArgs(byte[] p) : base(p) { connection_handle = p[2]; }
    }
    public class ConnectSelectiveEventArgs : ResultEventArgs
    {
        public readonly byte connection_handle;
        public ConnectSelectiveEventArgs(byte[] p) : base(p) { connection_handle = p[2]; }
    }
    public class DiscoverEventArgs : ResultEventArgs { public DiscoverEventArgs(byte[] p) : base(p) { } }
    public class EndProcedureEventArgs : ResultEventArgs { public EndProcedureEventArgs(byte[] p) : base(p) { } }
    public class SetAdvDataEventArgs : ResultEventArgs { public SetAdvDataEventArgs(byte[] p) : base(p) { } }
    public class SetAdvParametersEventArgs : ResultEventArgs { public SetAdvParametersEventArgs(byte[] p) : base(p) { } }
    public class SetDirectedConnectableModeEventArgs : ResultEventArgs { public SetDirectedConnectableModeEventArgs(byte[] p) : base(p) { } }
    public class SetFilteringEventArgs : ResultEventArgs { public SetFilteringEventArgs(byte[] p) : base(p) { } }
    public class SetModeEventArgs : ResultEventArgs { public SetModeEventArgs(byte[] p) : base(p) { } }
    public class SetPrivacyFlagsEventArgs : EventArgs { }
    public class SetScanParametersEventArgs : ResultEventArgs { public SetScanParametersEventArgs(byte[] p) : base(p) { } }
}

namespace Bluegiga.BLE.Responses.Hardware
{
    /// <summary>
    /// None of the Hardware responses decode anything in this stub. Most in the library carry a
    /// result, and some also return data.
    /// </summary>
    public class ADCReadEventArgs : EventArgs { }
    public class AnalogComparatorConfigIrqEventArgs : EventArgs { }
    public class AnalogComparatorEnableEventArgs : EventArgs { }
    public class AnalogComparatorReadEventArgs : EventArgs { }
    public class I2CReadEventArgs : EventArgs { }
    public class I2CWriteEventArgs : EventArgs { }
    public class IOPortConfigDirectionEventArgs : EventArgs { }
    public class IOPortConfigFunctionEventArgs : EventArgs { }
    public class IOPortConfigIrqEventArgs : EventArgs { }
    public class IOPortConfigPullEventArgs : EventArgs { }
    public class IOPortIrqDirectionEventArgs : EventArgs { }
    public class IOPortIrqEnableEventArgs : EventArgs { }
    public class IOPortReadEventArgs : EventArgs { }
    public class IOPortWriteEventArgs : EventArgs { }
    public class SPIConfigEventArgs : EventArgs { }
    public class SPITransferEventArgs : EventArgs { }
    public class SetRxgainEventArgs : EventArgs { }
    public class SetSoftTimerEventArgs : EventArgs { }
    public class SetTxpowerEventArgs : EventArgs { }
    public class TimerComparatorEventArgs : EventArgs { }
    public class UsbEnableEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Responses.SM
{
    /// <summary>
    /// Empty here. In the library, EncryptStart carries a handle and a result, and GetBonds carries
    /// the bond count.
    /// </summary>
    public class DeleteBondingEventArgs : EventArgs { }
    public class EncryptStartEventArgs : EventArgs { }
    public class GetBondsEventArgs : EventArgs { }
    public class PasskeyEntryEventArgs : EventArgs { }
    public class SetBondableModeEventArgs : EventArgs { }
    public class SetOobDataEventArgs : EventArgs { }
    public class SetParametersEventArgs : EventArgs { }
    public class WhitelistBondsEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Responses.System
{
    /// <summary>
    /// Empty here. The library's response carries the device's Bluetooth address.
    /// </summary>
    public class AddressGetEventArgs : EventArgs { }
    public class EndpointRXEventArgs : EventArgs { }
    public class EndpointSetWatermarksEventArgs : EventArgs { }
    public class EndpointTXEventArgs : EventArgs { }
    public class GetConnectionsEventArgs : EventArgs
    {
        public readonly byte maxconn;
        public GetConnectionsEventArgs(byte[] p) { maxconn = p[0]; }
    }
    public class GetCountersEventArgs : EventArgs
    {
        public readonly byte txok; public readonly byte txretry; public readonly byte rxok; public readonly byte rxfail; public readonly byte mbuf;
        public GetCountersEventArgs(byte[] p) { txok = p[0]; txretry = p[1]; rxok = p[2]; rxfail = p[3]; mbuf = p[4]; }
    }
    public class GetInfoEventArgs : EventArgs
    {
        public readonly ushort major; public readonly ushort minor; public readonly ushort patch; public readonly ushort build;
        public readonly ushort ll_version; public readonly byte protocol_version; public readonly byte hw;
        public GetInfoEventArgs(byte[] p)
        {
            major = U16(p, 0); minor = U16(p, 2); patch = U16(p, 4); build = U16(p, 6);
            ll_version = U16(p, 8); protocol_version = p[10]; hw = p[11];
        }
    }
    public class HelloEventArgs : EventArgs { }
    public class ReadMemoryEventArgs : EventArgs { }
    public class RegReadEventArgs : EventArgs { }
    public class RegWriteEventArgs : EventArgs { }
    public class ResetEventArgs : EventArgs { }
    public class WhitelistAppendEventArgs : EventArgs { }
    public class WhitelistClearEventArgs : EventArgs { }
    public class WhitelistRemoveEventArgs : EventArgs { }
}

namespace Bluegiga.BLE.Responses.Test
{
    public class ChannelModeEventArgs : EventArgs { }
    public class DebugEventArgs : EventArgs { }
    public class GetChannelMapEventArgs : EventArgs { }
    public class PHYEndEventArgs : EventArgs { }
    public class PHYRXEventArgs : EventArgs { }
    public class PHYResetEventArgs : EventArgs { }
    public class PHYTXEventArgs : EventArgs { }
}
