// Stand-in for Bluegiga's BGLib, the host library of the BGAPI protocol spoken by the BLED112 dongle
// (the vendor's library is not served). Written from the project's calls and the BGAPI packet format:
// a 4-byte header (bit 7 message type: 0 command/response, 1 event; bits 6..3 technology, 0 for BLE;
// bits 2..0 payload length high bits; payload length low byte; class id; command id), then the payload
// in little-endian order. Only the members the project uses.
using System;
using System.Collections.Generic;
using System.Linq;
using EA = Bluegiga.BLE.Events.ATTClient;
using EB = Bluegiga.BLE.Events.Attributes;
using EC = Bluegiga.BLE.Events.Connection;
using EG = Bluegiga.BLE.Events.GAP;
using ES = Bluegiga.BLE.Events.System;
using RA = Bluegiga.BLE.Responses.ATTClient;
using RB = Bluegiga.BLE.Responses.Attributes;
using RC = Bluegiga.BLE.Responses.Connection;
using RG = Bluegiga.BLE.Responses.GAP;
using RS = Bluegiga.BLE.Responses.System;

namespace Bluegiga
{
    public class BGLib
    {
        public event EA.AttributeFoundEventHandler BLEEventATTClientAttributeFound;
        public event EA.AttributeValueEventHandler BLEEventATTClientAttributeValue;
        public event EA.FindInformationFoundEventHandler BLEEventATTClientFindInformationFound;
        public event EA.GroupFoundEventHandler BLEEventATTClientGroupFound;
        public event EA.IndicatedEventHandler BLEEventATTClientIndicated;
        public event EA.ProcedureCompletedEventHandler BLEEventATTClientProcedureCompleted;
        public event EA.ReadMultipleResponseEventHandler BLEEventATTClientReadMultipleResponse;
        public event EB.StatusEventHandler BLEEventAttributesStatus;
        public event EB.UserReadRequestEventHandler BLEEventAttributesUserReadRequest;
        public event EB.ValueEventHandler BLEEventAttributesValue;
        public event EC.DisconnectedEventHandler BLEEventConnectionDisconnected;
        public event EC.FeatureIndEventHandler BLEEventConnectionFeatureInd;
        public event EC.RawRXEventHandler BLEEventConnectionRawRX;
        public event EC.StatusEventHandler BLEEventConnectionStatus;
        public event EC.VersionIndEventHandler BLEEventConnectionVersionInd;
        public event EG.ModeChangedEventHandler BLEEventGAPModeChanged;
        public event EG.ScanResponseEventHandler BLEEventGAPScanResponse;
        public event ES.DebugEventHandler BLEEventSystemDebug;
        public event ES.ProtocolErrorEventHandler BLEEventSystemProtocolError;
        public event RA.AttributeWriteEventHandler BLEResponseATTClientAttributeWrite;
        public event RA.ExecuteWriteEventHandler BLEResponseATTClientExecuteWrite;
        public event RA.FindByTypeValueEventHandler BLEResponseATTClientFindByTypeValue;
        public event RA.FindInformationEventHandler BLEResponseATTClientFindInformation;
        public event RA.IndicateConfirmEventHandler BLEResponseATTClientIndicateConfirm;
        public event RA.PrepareWriteEventHandler BLEResponseATTClientPrepareWrite;
        public event RA.ReadByGroupTypeEventHandler BLEResponseATTClientReadByGroupType;
        public event RA.ReadByHandleEventHandler BLEResponseATTClientReadByHandle;
        public event RA.ReadByTypeEventHandler BLEResponseATTClientReadByType;
        public event RA.ReadLongEventHandler BLEResponseATTClientReadLong;
        public event RA.ReadMultipleEventHandler BLEResponseATTClientReadMultiple;
        public event RA.WriteCommandEventHandler BLEResponseATTClientWriteCommand;
        public event RB.ReadEventHandler BLEResponseAttributesRead;
        public event RB.ReadTypeEventHandler BLEResponseAttributesReadType;
        public event RB.SendEventHandler BLEResponseAttributesSend;
        public event RB.UserReadResponseEventHandler BLEResponseAttributesUserReadResponse;
        public event RB.UserWriteResponseEventHandler BLEResponseAttributesUserWriteResponse;
        public event RB.WriteEventHandler BLEResponseAttributesWrite;
        public event RC.ChannelMapGetEventHandler BLEResponseConnectionChannelMapGet;
        public event RC.ChannelMapSetEventHandler BLEResponseConnectionChannelMapSet;
        public event RC.DisconnectEventHandler BLEResponseConnectionDisconnect;
        public event RC.FeaturesGetEventHandler BLEResponseConnectionFeaturesGet;
        public event RC.GetRssiEventHandler BLEResponseConnectionGetRssi;
        public event RC.GetStatusEventHandler BLEResponseConnectionGetStatus;
        public event RC.RawTXEventHandler BLEResponseConnectionRawTX;
        public event RC.UpdateEventHandler BLEResponseConnectionUpdate;
        public event RC.VersionUpdateEventHandler BLEResponseConnectionVersionUpdate;
        public event RG.ConnectDirectEventHandler BLEResponseGAPConnectDirect;
        public event RG.ConnectSelectiveEventHandler BLEResponseGAPConnectSelective;
        public event RG.DiscoverEventHandler BLEResponseGAPDiscover;
        public event RG.EndProcedureEventHandler BLEResponseGAPEndProcedure;
        public event RG.SetAdvDataEventHandler BLEResponseGAPSetAdvData;
        public event RG.SetAdvParametersEventHandler BLEResponseGAPSetAdvParameters;
        public event RG.SetDirectedConnectableModeEventHandler BLEResponseGAPSetDirectedConnectableMode;
        public event RG.SetFilteringEventHandler BLEResponseGAPSetFiltering;
        public event RG.SetModeEventHandler BLEResponseGAPSetMode;
        public event RG.SetPrivacyFlagsEventHandler BLEResponseGAPSetPrivacyFlags;
        public event RG.SetScanParametersEventHandler BLEResponseGAPSetScanParameters;
        public event RS.GetConnectionsEventHandler BLEResponseSystemGetConnections;
        public event RS.GetCountersEventHandler BLEResponseSystemGetCounters;
        public event RS.GetInfoEventHandler BLEResponseSystemGetInfo;
        public event RS.HelloEventHandler BLEResponseSystemHello;
        public event RS.ResetEventHandler BLEResponseSystemReset;

        readonly List<byte> _rx = new List<byte>();

        public byte[] BLECommandSystemHello() => Command(0, 1);
        public byte[] BLECommandSystemGetCounters() => Command(0, 5);
        public byte[] BLECommandSystemGetInfo() => Command(0, 8);
        public byte[] BLECommandConnectionDisconnect(byte connection) => Command(3, 0, connection);
        public byte[] BLECommandConnectionGetRssi(byte connection) => Command(3, 1, connection);
        public byte[] BLECommandATTClientFindInformation(byte connection, ushort start, ushort end) =>
            Command(4, 3, connection, (byte)start, (byte)(start >> 8), (byte)end, (byte)(end >> 8));
        public byte[] BLECommandATTClientReadByHandle(byte connection, ushort chrhandle) =>
            Command(4, 4, connection, (byte)chrhandle, (byte)(chrhandle >> 8));
        public byte[] BLECommandATTClientAttributeWrite(byte connection, ushort atthandle, byte[] data) =>
            Command(4, 5, new byte[] { connection, (byte)atthandle, (byte)(atthandle >> 8), (byte)data.Length }.Concat(data).ToArray());
        public byte[] BLECommandGAPDiscover(byte mode) => Command(6, 2, mode);
        public byte[] BLECommandGAPEndProcedure() => Command(6, 4);
        public byte[] BLECommandGAPSetScanParameters(ushort scan_interval, ushort scan_window, byte active) =>
            Command(6, 7, (byte)scan_interval, (byte)(scan_interval >> 8), (byte)scan_window, (byte)(scan_window >> 8), active);
        public byte[] BLECommandGAPConnectDirect(byte[] address, byte addr_type, ushort conn_interval_min, ushort conn_interval_max, ushort timeout, ushort latency) =>
            Command(6, 3, address.Take(6).Concat(new[] { addr_type, (byte)conn_interval_min, (byte)(conn_interval_min >> 8), (byte)conn_interval_max,
                (byte)(conn_interval_max >> 8), (byte)timeout, (byte)(timeout >> 8), (byte)latency, (byte)(latency >> 8) }).ToArray());

        static byte[] Command(byte classId, byte commandId, params byte[] payload) =>
            new[] { (byte)((payload.Length >> 8) & 7), (byte)payload.Length, classId, commandId }.Concat(payload).ToArray();

        /// <summary>
        /// Writes a built command to the dongle link: the project's dongle connection, which this
        /// library cannot name, so its SendMessage(byte[]) is found on the object's interfaces.
        /// </summary>
        public ushort SendCommand(object port, byte[] command)
        {
            port.GetType().GetInterfaces().Prepend(port.GetType())
                .Select(t => t.GetMethod("SendMessage", new[] { typeof(byte[]) })).First(m => m != null)
                .Invoke(port, new object[] { command });
            return 0;
        }

        /// <summary>
        /// Takes the received bytes one at a time; once a whole packet is in, raises its event.
        /// Bytes outside a packet that cannot start a BLE packet are skipped.
        /// </summary>
        public ushort Parse(byte ch)
        {
            if (_rx.Count == 0 && (ch & 0x78) != 0)
                return 0;
            _rx.Add(ch);
            if (_rx.Count < 4 || _rx.Count < 4 + ((_rx[0] & 7) << 8 | _rx[1]))
                return 0;
            var header = _rx.Take(4).ToArray();
            var p = _rx.Skip(4).ToArray();
            _rx.Clear();
            Raise((header[0] & 0x80) << 8 | header[2] << 8 | header[3], p);
            return 0;
        }

        void Raise(int message, byte[] p)
        {
            // A message id that is not listed raises nothing here. The real library also raises
            // events this switch never does, such as its system boot event (class 0, event 0).
            switch (message)
            {
                case 0x0000: BLEResponseSystemReset?.Invoke(this, new RS.ResetEventArgs()); break;
                case 0x0001: BLEResponseSystemHello?.Invoke(this, new RS.HelloEventArgs()); break;
                case 0x0005: BLEResponseSystemGetCounters?.Invoke(this, new RS.GetCountersEventArgs(p)); break;
                case 0x0006: BLEResponseSystemGetConnections?.Invoke(this, new RS.GetConnectionsEventArgs(p)); break;
                case 0x0008: BLEResponseSystemGetInfo?.Invoke(this, new RS.GetInfoEventArgs(p)); break;
                case 0x0200: BLEResponseAttributesWrite?.Invoke(this, new RB.WriteEventArgs(p)); break;
                case 0x0201: BLEResponseAttributesRead?.Invoke(this, new RB.ReadEventArgs(p)); break;
                case 0x0202: BLEResponseAttributesReadType?.Invoke(this, new RB.ReadTypeEventArgs(p)); break;
                case 0x0203: BLEResponseAttributesUserReadResponse?.Invoke(this, new RB.UserReadResponseEventArgs()); break;
                case 0x0204: BLEResponseAttributesUserWriteResponse?.Invoke(this, new RB.UserWriteResponseEventArgs()); break;
                case 0x0205: BLEResponseAttributesSend?.Invoke(this, new RB.SendEventArgs(p)); break;
                case 0x0300: BLEResponseConnectionDisconnect?.Invoke(this, new RC.DisconnectEventArgs(p)); break;
                case 0x0301: BLEResponseConnectionGetRssi?.Invoke(this, new RC.GetRssiEventArgs(p)); break;
                case 0x0302: BLEResponseConnectionUpdate?.Invoke(this, new RC.UpdateEventArgs(p)); break;
                case 0x0303: BLEResponseConnectionVersionUpdate?.Invoke(this, new RC.VersionUpdateEventArgs(p)); break;
                case 0x0304: BLEResponseConnectionChannelMapGet?.Invoke(this, new RC.ChannelMapGetEventArgs()); break;
                case 0x0305: BLEResponseConnectionChannelMapSet?.Invoke(this, new RC.ChannelMapSetEventArgs()); break;
                case 0x0306: BLEResponseConnectionFeaturesGet?.Invoke(this, new RC.FeaturesGetEventArgs(p)); break;
                case 0x0307: BLEResponseConnectionGetStatus?.Invoke(this, new RC.GetStatusEventArgs(p)); break;
                case 0x0308: BLEResponseConnectionRawTX?.Invoke(this, new RC.RawTXEventArgs(p)); break;
                case 0x0400: BLEResponseATTClientFindByTypeValue?.Invoke(this, new RA.FindByTypeValueEventArgs(p)); break;
                case 0x0401: BLEResponseATTClientReadByGroupType?.Invoke(this, new RA.ReadByGroupTypeEventArgs(p)); break;
                case 0x0402: BLEResponseATTClientReadByType?.Invoke(this, new RA.ReadByTypeEventArgs(p)); break;
                case 0x0403: BLEResponseATTClientFindInformation?.Invoke(this, new RA.FindInformationEventArgs(p)); break;
                case 0x0404: BLEResponseATTClientReadByHandle?.Invoke(this, new RA.ReadByHandleEventArgs(p)); break;
                case 0x0405: BLEResponseATTClientAttributeWrite?.Invoke(this, new RA.AttributeWriteEventArgs(p)); break;
                case 0x0406: BLEResponseATTClientWriteCommand?.Invoke(this, new RA.WriteCommandEventArgs(p)); break;
                case 0x0407: BLEResponseATTClientIndicateConfirm?.Invoke(this, new RA.IndicateConfirmEventArgs(p)); break;
                case 0x0408: BLEResponseATTClientReadLong?.Invoke(this, new RA.ReadLongEventArgs(p)); break;
                case 0x0409: BLEResponseATTClientPrepareWrite?.Invoke(this, new RA.PrepareWriteEventArgs(p)); break;
                case 0x040A: BLEResponseATTClientExecuteWrite?.Invoke(this, new RA.ExecuteWriteEventArgs(p)); break;
                case 0x040B: BLEResponseATTClientReadMultiple?.Invoke(this, new RA.ReadMultipleEventArgs(p)); break;
                case 0x0600: BLEResponseGAPSetPrivacyFlags?.Invoke(this, new RG.SetPrivacyFlagsEventArgs()); break;
                case 0x0601: BLEResponseGAPSetMode?.Invoke(this, new RG.SetModeEventArgs(p)); break;
                case 0x0602: BLEResponseGAPDiscover?.Invoke(this, new RG.DiscoverEventArgs(p)); break;
                case 0x0603: BLEResponseGAPConnectDirect?.Invoke(this, new RG.ConnectDirectEventArgs(p)); break;
                case 0x0604: BLEResponseGAPEndProcedure?.Invoke(this, new RG.EndProcedureEventArgs(p)); break;
                case 0x0605: BLEResponseGAPConnectSelective?.Invoke(this, new RG.ConnectSelectiveEventArgs(p)); break;
                case 0x0606: BLEResponseGAPSetFiltering?.Invoke(this, new RG.SetFilteringEventArgs(p)); break;
                case 0x0607: BLEResponseGAPSetScanParameters?.Invoke(this, new RG.SetScanParametersEventArgs(p)); break;
                case 0x0608: BLEResponseGAPSetAdvParameters?.Invoke(this, new RG.SetAdvParametersEventArgs(p)); break;
                case 0x0609: BLEResponseGAPSetAdvData?.Invoke(this, new RG.SetAdvDataEventArgs(p)); break;
                case 0x060A: BLEResponseGAPSetDirectedConnectableMode?.Invoke(this, new RG.SetDirectedConnectableModeEventArgs(p)); break;
                case 0x8001: BLEEventSystemDebug?.Invoke(this, new ES.DebugEventArgs()); break;
                case 0x8006: BLEEventSystemProtocolError?.Invoke(this, new ES.ProtocolErrorEventArgs(p)); break;
                case 0x8200: BLEEventAttributesValue?.Invoke(this, new EB.ValueEventArgs(p)); break;
                case 0x8201: BLEEventAttributesUserReadRequest?.Invoke(this, new EB.UserReadRequestEventArgs(p)); break;
                case 0x8202: BLEEventAttributesStatus?.Invoke(this, new EB.StatusEventArgs(p)); break;
                case 0x8300: BLEEventConnectionStatus?.Invoke(this, new EC.StatusEventArgs(p)); break;
                case 0x8301: BLEEventConnectionVersionInd?.Invoke(this, new EC.VersionIndEventArgs()); break;
                case 0x8302: BLEEventConnectionFeatureInd?.Invoke(this, new EC.FeatureIndEventArgs(p)); break;
                case 0x8303: BLEEventConnectionRawRX?.Invoke(this, new EC.RawRXEventArgs()); break;
                case 0x8304: BLEEventConnectionDisconnected?.Invoke(this, new EC.DisconnectedEventArgs(p)); break;
                case 0x8400: BLEEventATTClientIndicated?.Invoke(this, new EA.IndicatedEventArgs(p)); break;
                case 0x8401: BLEEventATTClientProcedureCompleted?.Invoke(this, new EA.ProcedureCompletedEventArgs(p)); break;
                case 0x8402: BLEEventATTClientGroupFound?.Invoke(this, new EA.GroupFoundEventArgs(p)); break;
                case 0x8403: BLEEventATTClientAttributeFound?.Invoke(this, new EA.AttributeFoundEventArgs(p)); break;
                case 0x8404: BLEEventATTClientFindInformationFound?.Invoke(this, new EA.FindInformationFoundEventArgs(p)); break;
                case 0x8405: BLEEventATTClientAttributeValue?.Invoke(this, new EA.AttributeValueEventArgs(p)); break;
                case 0x8406: BLEEventATTClientReadMultipleResponse?.Invoke(this, new EA.ReadMultipleResponseEventArgs(p)); break;
                case 0x8600: BLEEventGAPScanResponse?.Invoke(this, new EG.ScanResponseEventArgs(p)); break;
                case 0x8601: BLEEventGAPModeChanged?.Invoke(this, new EG.ModeChangedEventArgs(p)); break;
            }
        }

        /// <summary>A little-endian uint16 of the payload.</summary>
        internal static ushort U16(byte[] p, int at) => (ushort)(p[at] | p[at + 1] << 8);

        /// <summary>A uint8array of the payload: a length byte, then that many bytes.</summary>
        internal static byte[] Array8(byte[] p, int at) => p.Skip(at + 1).Take(p[at]).ToArray();
    }
}
