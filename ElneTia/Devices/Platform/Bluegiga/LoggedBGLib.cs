/*
 * Wraps the BGLib parser so that every command sent to the dongle and every chunk of data received
 * from it first passes through an optional recorder, and each BGLib event or response it raises is
 * written to the "bglib" log as readable text. Outgoing commands go through SendCommand, which
 * records the raw bytes before handing them to the base class. Incoming buffers go through Parse,
 * which records them and then feeds the base parser one byte at a time. The handlers attached in
 * the constructor turn each event's fields into key:value pairs, and two sets of per-name state
 * damp runs of repeated events. The base single-byte Parse and raw SendCommand are hidden, so code
 * that uses this type cannot skip the recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Bluegiga;
using Bluegiga.BLE.Events.GAP;
using Bluegiga.BLE.Responses.GAP;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Studio.Bluegiga;

namespace ElneTia.Devices.Platform.Bluegiga
{
  using Bluegiga = global::Bluegiga;
  /// <summary>
  /// For debugging - wraps the parsing of bluegiga commands and events so that we can record what we've received
  /// Ideally, nothing in our code other than this uses the events directly from BGLib.  Use the MeasurmentEvents on the connection or
  /// other Rx events
  /// </summary>
  public class LoggedBGLib : BGLib
  {
    /// <summary>
    /// Optional sink for raw Tx/Rx bytes; every use goes through ?. so a null recorder just turns
    /// recording off while text logging keeps working.
    /// </summary>
    IBluegigaRecorder _recorder;
    const bool _suppressDuplicatedEvents = true;
    /// <summary>
    /// Name of the last event seen by LogEvent, shared by all events without a connection; it is
    /// compared only by name, so the same event with different field values still counts as a
    /// repeat.
    /// </summary>
    string _lastEventLogged;
    /// <summary>
    /// True once a repeat of _lastEventLogged has been logged with "..."; after that, further
    /// repeats are dropped until a different event name arrives.
    /// </summary>
    bool _suppressedLastEvent;
    /// <summary>
    /// Gates only the text log in Log; the recorder calls in SendCommand and Parse do not check it.
    /// </summary>
    bool _isLoggingEnabled = true;
    /// <summary>
    /// Last event name per connection handle, indexed by the handle; only handles 0 to 9 get this
    /// state, and LogChannelEvent logs higher handles every time.
    /// </summary>
    string[] _lastEventLoggedPerChannel = new string[10];
    /// <summary>
    /// Per-handle counterpart of _suppressedLastEvent, kept in step with _lastEventLoggedPerChannel
    /// at the same index.
    /// </summary>
    bool[] _suppressedLastEventPerChannel = new bool[10];

    /// <summary>
    /// Attaches every logging handler once, so each instance logs from the moment it is built;
    /// calling EnableBGLibLogging again would attach a second copy of every handler.
    /// </summary>
    public LoggedBGLib(IBluegigaRecorder recorder) : base()
    {
      _recorder = recorder;
      EnableBGLibLogging();
    }

    /// <summary>
    /// Suppression state still advances while this is off, because LogEvent and LogChannelEvent
    /// update it before calling Log, so the first event after re-enabling may come out with "..."
    /// or not at all.
    /// </summary>
    public void SetLoggingEnabled(bool value)
    {
      _isLoggingEnabled = value;
    }

    /// <summary>
    /// Every text line from this class passes through here, so this one check covers events and
    /// responses alike.
    /// </summary>
    public void Log(string message)
    {
      if ( _isLoggingEnabled ) 
        TrackingLastFileLogger.Log(message, "bglib");
    }

    /// <summary>
    /// Hides the base SendCommand with new, so only calls made through a LoggedBGLib-typed
    /// reference get recorded; a call through a plain BGLib reference reaches the base method
    /// directly.
    /// </summary>
    public new void SendCommand(IBluegigaDongleConnection connection, IBluegigaCommand command)
    {
      // The command builds its own bytes against this BGLib instance, and those exact bytes are
      // both recorded and sent, so the recording matches what went out.
      var data = command.GetRaw(this);
      // Recording happens before the send, so the bytes appear in the recording even if the base
      // send then throws.
      _recorder?.Tx(data);
      base.SendCommand(connection, data);
    }

    public void Parse(byte[] data)
    {
      // The whole buffer is recorded before any byte is parsed, so it is captured even if a
      // handler fired during parsing throws partway through.
      _recorder?.Rx(data);

      // The base parser is given one byte per call, so packet boundaries need not match the
      // buffers passed in; a packet split across two calls to Parse is still handled.
      foreach (var byt in data)
      {
        base.Parse(byt);
      }

    }

    /// <summary>
    /// To ensure all commands is logged, use SendCommand(IBluegigaCommand command) instead
    /// </summary>
    [Obsolete("To ensure all commands are logged, please use the SendCommand that takes a IBluegigaCommand.", true)]
    public new ushort SendCommand(IBluegigaHardwareConnector port, byte[] command)
    {
      // Obsolete with error set to true makes any compiled call to this a build error; the throw
      // covers any call that still reaches it at run time.
      throw new Exception("To ensure all commands are logged, please use the SendCommand that takes a IBluegigaCommand.");
    }

    /// <summary>
    /// To ensure all received data is logged, use Parse(byte[] data) instead
    /// </summary>
    [Obsolete("To ensure all received data is logged, please use the other Parse method.", true)]
    public new ushort Parse(byte ch)
    {
      // Like the hidden SendCommand, this is a build error to call directly, which pushes all
      // received data through Parse(byte[]) and so through the recorder.
      throw new Exception("To ensure all commands is logged, please use the other parse command.");
    }

    /// <summary>
    /// Event handlers that carry a connection handle go to LogChannelEvent with that handle as the
    /// channel, so repeats are damped per connection; events without one go to LogEvent and share
    /// the global repeat state; responses go to LogResponse, which never suppresses.
    /// </summary>
    void EnableBGLibLogging()
    {
      // e.connection is used twice: once as the channel index for suppression and once as a logged
      // field.
      BLEEventATTClientAttributeFound += new Bluegiga.BLE.Events.ATTClient.AttributeFoundEventHandler((s, e) => LogChannelEvent("BLEEventATTClientAttributeFound", e.connection, KVP("connection", e.connection)));
      BLEEventATTClientAttributeValue += new Bluegiga.BLE.Events.ATTClient.AttributeValueEventHandler((s, e) => LogChannelEvent("BLEEventATTClientAttributeValue", e.connection, KVP("connection", e.connection), KVP("atthandle", e.atthandle)));
      BLEEventATTClientFindInformationFound += new Bluegiga.BLE.Events.ATTClient.FindInformationFoundEventHandler((s, e) => LogChannelEvent("BLEEventATTClientFindInformationFound", e.connection, KVP("connection", e.connection)));
      BLEEventATTClientGroupFound += new Bluegiga.BLE.Events.ATTClient.GroupFoundEventHandler((s, e) => LogChannelEvent("BLEEventATTClientGroupFound", e.connection, KVP("connection", e.connection)));
      BLEEventATTClientIndicated += new Bluegiga.BLE.Events.ATTClient.IndicatedEventHandler((s, e) => LogChannelEvent("BLEEventATTClientIndicated", e.connection, KVP("connection", e.connection), KVP("atthandle", e.attrhandle)));
      BLEEventATTClientProcedureCompleted += new Bluegiga.BLE.Events.ATTClient.ProcedureCompletedEventHandler((s, e) => LogChannelEvent("BLEEventATTClientProcedureCompleted", e.connection, KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEEventATTClientReadMultipleResponse += new Bluegiga.BLE.Events.ATTClient.ReadMultipleResponseEventHandler((s, e) => LogChannelEvent("BLEEventATTClientReadMultipleResponse", e.connection, KVP("connection", e.connection)));
      // Attribute status has no connection handle, so it is damped in the global state together
      // with GAP and system events.
      BLEEventAttributesStatus += new Bluegiga.BLE.Events.Attributes.StatusEventHandler((s, e) => LogEvent("BLEEventAttributesStatus", KVP("handle", e.handle), KVPBinary("flags", e.flags)));
      BLEEventAttributesUserReadRequest += new Bluegiga.BLE.Events.Attributes.UserReadRequestEventHandler((s, e) => LogChannelEvent("BLEEventAttributesUserReadRequest", e.connection, KVP("handle", e.handle), KVP("connection", e.connection)));
      BLEEventAttributesValue += new Bluegiga.BLE.Events.Attributes.ValueEventHandler((s, e) => LogChannelEvent("BLEEventAttributesValue", e.connection, KVP("handle", e.handle), KVP("connection", e.connection), KVPErrorCode("reason", e.reason)));
      BLEEventConnectionDisconnected += new Bluegiga.BLE.Events.Connection.DisconnectedEventHandler((s, e) => LogChannelEvent("BLEEventConnectionDisconnected", e.connection, KVP("connection", e.connection), KVPErrorCode("reason", e.reason)));
      BLEEventConnectionFeatureInd += new Bluegiga.BLE.Events.Connection.FeatureIndEventHandler((s, e) => LogChannelEvent("BLEEventConnectionFeatureInd", e.connection, KVP("connection", e.connection)));
      // Raw RX and similar events are logged by name only, so the line ends after the name and a
      // trailing space.
      BLEEventConnectionRawRX += new Bluegiga.BLE.Events.Connection.RawRXEventHandler((s, e) => LogEvent("BLEEventConnectionRawRX"));
      BLEEventConnectionStatus += new Bluegiga.BLE.Events.Connection.StatusEventHandler((s, e) => LogChannelEvent("BLEEventConnectionStatus", e.connection, KVP("connection", e.connection), KVPBinary("flags", e.flags), KVP("conn_interval", e.conn_interval)));
      BLEEventConnectionVersionInd += new Bluegiga.BLE.Events.Connection.VersionIndEventHandler((s, e) => LogEvent("BLEEventConnectionVersionInd"));
      BLEEventAttributesStatus += new Bluegiga.BLE.Events.Attributes.StatusEventHandler((s, e) => LogEvent("BLEEventAttributesStatus", KVP("handle", e.handle), KVPBinary("flags", e.flags)));
      BLEEventAttributesUserReadRequest += new Bluegiga.BLE.Events.Attributes.UserReadRequestEventHandler((s, e) => LogEvent("BLEEventAttributesUserReadRequest"));
      BLEEventAttributesValue += new Bluegiga.BLE.Events.Attributes.ValueEventHandler((s, e) => LogEvent("BLEEventAttributesValue"));
      // GAP mode and scan events have no connection, so for example a stream of scan responses
      // collapses to one full line, one "..." line, then silence until some other non-channel
      // event arrives.
      BLEEventGAPModeChanged += new Bluegiga.BLE.Events.GAP.ModeChangedEventHandler((s, e) => LogEvent("BLEEventGAPModeChanged", KVP("connect", e.connect), KVP("discover", e.discover)));
      // The sender address bytes are turned into text by the shared helper instead of the default
      // ToString, which would print only the array type name.
      BLEEventGAPScanResponse += new Bluegiga.BLE.Events.GAP.ScanResponseEventHandler((s, e) => LogEvent("BLEEventGAPScanResponse", KVPHex("sender", e.sender), KVP("packet_type", e.packet_type)));
      // The fixed "!!!:!!!" pair makes protocol errors easy to find in the log.
      BLEEventSystemProtocolError += new Bluegiga.BLE.Events.System.ProtocolErrorEventHandler((s, e) => LogEvent("BLEEventSystemProtocolError", KVP("!!!", "!!!"), KVPErrorCode("reason", e.reason)));
      BLEEventSystemDebug += new Bluegiga.BLE.Events.System.DebugEventHandler((s, e) => LogEvent("BLEEventSystemDebug"));
      // Response results go through KVPErrorCode, so each line shows the hex code and, where the
      // table knows it, a short message in brackets.
      BLEResponseATTClientAttributeWrite += new Bluegiga.BLE.Responses.ATTClient.AttributeWriteEventHandler((s, e) => LogResponse("BLEResponseATTClientAttributeWrite", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientExecuteWrite += new Bluegiga.BLE.Responses.ATTClient.ExecuteWriteEventHandler((s, e) => LogResponse("BLEResponseATTClientExecuteWrite", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientFindByTypeValue += new Bluegiga.BLE.Responses.ATTClient.FindByTypeValueEventHandler((s, e) => LogResponse("BLEResponseATTClientFindByTypeValue", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientFindInformation += new Bluegiga.BLE.Responses.ATTClient.FindInformationEventHandler((s, e) => LogResponse("BLEResponseATTClientFindInformation", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientIndicateConfirm += new Bluegiga.BLE.Responses.ATTClient.IndicateConfirmEventHandler((s, e) => LogResponse("BLEResponseATTClientIndicateConfirm", KVPErrorCode("result", e.result)));
      BLEResponseATTClientPrepareWrite += new Bluegiga.BLE.Responses.ATTClient.PrepareWriteEventHandler((s, e) => LogResponse("BLEResponseATTClientPrepareWrite", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientReadByGroupType += new Bluegiga.BLE.Responses.ATTClient.ReadByGroupTypeEventHandler((s, e) => LogResponse("BLEResponseATTClientReadByGroupType", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientReadByHandle += new Bluegiga.BLE.Responses.ATTClient.ReadByHandleEventHandler((s, e) => LogResponse("BLEResponseATTClientReadByHandle", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientReadByType += new Bluegiga.BLE.Responses.ATTClient.ReadByTypeEventHandler((s, e) => LogResponse("BLEResponseATTClientReadByType", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientReadLong += new Bluegiga.BLE.Responses.ATTClient.ReadLongEventHandler((s, e) => LogResponse("BLEResponseATTClientReadLong", KVP("connection", e.connection), KVP("result", e.result)));
      BLEResponseATTClientReadMultiple += new Bluegiga.BLE.Responses.ATTClient.ReadMultipleEventHandler((s, e) => LogResponse("BLEResponseATTClientReadMultiple", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientExecuteWrite += new Bluegiga.BLE.Responses.ATTClient.ExecuteWriteEventHandler((s, e) => LogResponse("BLEResponseATTClientExecuteWrite", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseATTClientWriteCommand += new Bluegiga.BLE.Responses.ATTClient.WriteCommandEventHandler((s, e) => LogResponse("BLEResponseATTClientWriteCommand", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseAttributesRead += new Bluegiga.BLE.Responses.Attributes.ReadEventHandler((s, e) => LogResponse("BLEResponseAttributesRead", KVP("handle", e.handle), KVPErrorCode("result", e.result)));
      BLEResponseAttributesReadType += new Bluegiga.BLE.Responses.Attributes.ReadTypeEventHandler((s, e) => LogResponse("BLEResponseAttributesReadType", KVP("handle", e.handle), KVPErrorCode("result", e.result)));
      BLEResponseAttributesSend += new Bluegiga.BLE.Responses.Attributes.SendEventHandler((s, e) => LogResponse("BLEResponseAttributesSend", KVPErrorCode("result", e.result)));
      BLEResponseAttributesUserReadResponse += new Bluegiga.BLE.Responses.Attributes.UserReadResponseEventHandler((s, e) => LogResponse("BLEResponseAttributesUserReadResponse"));
      BLEResponseAttributesUserWriteResponse += new Bluegiga.BLE.Responses.Attributes.UserWriteResponseEventHandler((s, e) => LogResponse("BLEResponseAttributesUserWriteResponse"));
      BLEResponseAttributesWrite += new Bluegiga.BLE.Responses.Attributes.WriteEventHandler((s, e) => LogResponse("BLEResponseAttributesWrite", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetAdvData += new Bluegiga.BLE.Responses.GAP.SetAdvDataEventHandler((s, e) => LogResponse("BLEResponseGAPSetAdvData", KVPErrorCode("result", e.result)));
      // For connect responses, the connection handle is logged next to the result so later channel
      // events can be matched to the attempt.
      BLEResponseGAPConnectDirect += new Bluegiga.BLE.Responses.GAP.ConnectDirectEventHandler((s, e) => LogResponse("BLEResponseGAPConnectDirect", KVPErrorCode("result", e.result), KVP("connection_handle", e.connection_handle)));
      BLEResponseGAPConnectSelective += new Bluegiga.BLE.Responses.GAP.ConnectSelectiveEventHandler((s, e) => LogResponse("BLEResponseGAPConnectSelective", KVPErrorCode("result", e.result), KVP("connection_handle", e.connection_handle)));
      BLEResponseGAPDiscover += new Bluegiga.BLE.Responses.GAP.DiscoverEventHandler((s, e) => LogResponse("BLEResponseGAPDiscover", KVPErrorCode("result", e.result)));
      BLEResponseGAPEndProcedure += new Bluegiga.BLE.Responses.GAP.EndProcedureEventHandler((s, e) => LogResponse("BLEResponseGAPEndProcedure", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetAdvData += new Bluegiga.BLE.Responses.GAP.SetAdvDataEventHandler((s, e) => LogResponse("BLEResponseGAPSetAdvData", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetAdvParameters += new Bluegiga.BLE.Responses.GAP.SetAdvParametersEventHandler((s, e) => LogResponse("BLEResponseGAPSetAdvParameters", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetDirectedConnectableMode += new Bluegiga.BLE.Responses.GAP.SetDirectedConnectableModeEventHandler((s, e) => LogResponse("BLEResponseGAPSetDirectedConnectableMode", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetFiltering += new Bluegiga.BLE.Responses.GAP.SetFilteringEventHandler((s, e) => LogResponse("BLEResponseGAPSetFiltering", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetMode += new Bluegiga.BLE.Responses.GAP.SetModeEventHandler((s, e) => LogResponse("BLEResponseGAPSetMode", KVPErrorCode("result", e.result)));
      BLEResponseGAPSetPrivacyFlags += new Bluegiga.BLE.Responses.GAP.SetPrivacyFlagsEventHandler((s, e) => LogResponse("BLEResponseGAPSetPrivacyFlags"));
      BLEResponseGAPSetScanParameters += new Bluegiga.BLE.Responses.GAP.SetScanParametersEventHandler((s, e) => LogResponse("BLEResponseGAPSetScanParameters", KVPErrorCode("result", e.result)));
      BLEResponseConnectionChannelMapGet += new Bluegiga.BLE.Responses.Connection.ChannelMapGetEventHandler((s, e) => LogResponse("BLEResponseConnectionChannelMapGet"));
      BLEResponseConnectionChannelMapSet += new Bluegiga.BLE.Responses.Connection.ChannelMapSetEventHandler((s, e) => LogResponse("BLEResponseConnectionChannelMapSet"));
      BLEResponseConnectionDisconnect += new Bluegiga.BLE.Responses.Connection.DisconnectEventHandler((s, e) => LogResponse("BLEResponseConnectionDisconnect", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseConnectionFeaturesGet += new Bluegiga.BLE.Responses.Connection.FeaturesGetEventHandler((s, e) => LogResponse("BLEResponseConnectionFeaturesGet", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseConnectionGetRssi += new Bluegiga.BLE.Responses.Connection.GetRssiEventHandler((s, e) => LogResponse("BLEResponseConnectionGetRssi", KVP("connection", e.connection), KVP("rssi", e.rssi)));
      BLEResponseConnectionGetStatus += new Bluegiga.BLE.Responses.Connection.GetStatusEventHandler((s, e) => LogResponse("BLEResponseConnectionGetStatus", KVP("connection", e.connection)));
      BLEResponseConnectionRawTX += new Bluegiga.BLE.Responses.Connection.RawTXEventHandler((s, e) => LogResponse("BLEResponseConnectionRawTX", KVP("connection", e.connection)));
      BLEResponseConnectionUpdate += new Bluegiga.BLE.Responses.Connection.UpdateEventHandler((s, e) => LogResponse("BLEResponseConnectionUpdate", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseConnectionVersionUpdate += new Bluegiga.BLE.Responses.Connection.VersionUpdateEventHandler((s, e) => LogResponse("BLEResponseConnectionVersionUpdate", KVP("connection", e.connection), KVPErrorCode("result", e.result)));
      BLEResponseSystemReset += new Bluegiga.BLE.Responses.System.ResetEventHandler((s, e) => LogResponse("BLEResponseSystemReset"));
      BLEResponseSystemGetConnections += new Bluegiga.BLE.Responses.System.GetConnectionsEventHandler((s, e) => LogResponse("BLEResponseSystemGetConnections", KVP("maxconn", e.maxconn)));
      // Counter values are logged with plain ToString, so they appear in decimal.
      BLEResponseSystemGetCounters += new Bluegiga.BLE.Responses.System.GetCountersEventHandler((s, e) => LogResponse("BLEResponseSystemGetCounters", KVP("txok", e.txok), KVP("txretry", e.txretry), KVP("rxok", e.rxok), KVP("rxfail", e.rxfail), KVP("mbuf", e.mbuf)));
      BLEResponseSystemHello += new Bluegiga.BLE.Responses.System.HelloEventHandler((s, e) => LogResponse("BLEResponseSystemHello"));
      // The version fields are each logged in decimal through KVP, one pair per field.
      BLEResponseSystemGetInfo += new Bluegiga.BLE.Responses.System.GetInfoEventHandler((s, e) => LogResponse("BLEResponseSystemGetInfo", KVP("major", e.major), KVP("minor", e.minor), KVP("patch", e.patch), KVP("build", e.build), KVP("ll_version", e.ll_version), KVP("protocol_version", e.protocol_version), KVP("hw", e.hw)));
    }

    /// <summary>
    /// Repeat damping by name: for names A, A, A, B this logs "A", then "A...", drops the third A,
    /// then logs "B" and resets the state for B.
    /// </summary>
    private void LogEvent(string name, params KeyValuePair<string, string>[] values)
    {
      // Only the immediately preceding non-channel event counts, so alternating names such as A,
      // B, A are each logged in full.
      if (name == _lastEventLogged)
      {
        // A third or later consecutive repeat returns here without writing anything, so a long run
        // leaves just two lines.
        if (_suppressedLastEvent) return;
        // The second occurrence is logged but flagged, so its line carries "..." to show that more
        // of the same may have been dropped.
        _suppressedLastEvent = true;
      }
      else
      {
        _lastEventLogged = name;
        _suppressedLastEvent = false;
      }

      // Produces lines such as "Received event BLEEventGAPModeChanged connect:2, discover:1"; the
      // "..." goes straight after the name.
      Log("Received event " + name + (_suppressedLastEvent ? "..." : "" ) + " " + String.Join(", ", values.Select(kvp => kvp.Key + ":" + kvp.Value)));
    }

    /// <summary>
    /// Same damping rules as LogEvent, but the state is kept per connection handle, so a run on one
    /// connection does not hide events from another.
    /// </summary>
    private void LogChannelEvent(string name, byte channel, params KeyValuePair<string, string>[] values)
    {
      // Stays false for handles outside the arrays, so those events are always logged in full.
      bool suppressed = false;
      // The channel is a byte, so it is never negative; this bound alone keeps the array index
      // valid, and handles 10 and up skip the state entirely.
      if (channel < _lastEventLoggedPerChannel.Length)
      {
        if (name == _lastEventLoggedPerChannel[channel])
        {
          // A third consecutive repeat on the same handle is dropped here, just as in LogEvent.
          if (_suppressedLastEventPerChannel[channel]) return;
          // The flag is stored and copied into the local in one step, so the line about to be
          // written shows "...".
          suppressed = _suppressedLastEventPerChannel[channel] = true;
        }
        else
        {
          _lastEventLoggedPerChannel[channel] = name;
          // A new name on this handle resets the flag, so the next repeat of it will again be
          // logged once with "...".
          suppressed = _suppressedLastEventPerChannel[channel] = false;
        }
      }

      

      Log("Received event " + name + (suppressed ? "..." : "" ) + " " + String.Join(", ", values.Select(kvp => kvp.Key + ":" + kvp.Value)));
    }

    /// <summary>
    /// Responses are never suppressed, since each one answers a command and a missing line would
    /// hide a sent command's outcome.
    /// </summary>
    private void LogResponse(string name, params KeyValuePair<string, string>[] values)
    {
      Log("Received response " + name + " " + String.Join(", ", values.Select(kvp => kvp.Key + ":" + kvp.Value)));
    }

    /// <summary>
    /// ToString is called through ?., so a null value becomes a null string and prints as an empty
    /// value, for example "key:".
    /// </summary>
    KeyValuePair<string, string> KVP(string name, object value)
    {
      return new KeyValuePair<string, string>(name, value?.ToString());
    }
    /// <summary>
    /// Formats a BGLib result code as hex plus its message, for example 0x0186 becomes "0x0186(Not
    /// Connected)".
    /// </summary>
    KeyValuePair<string, string> KVPErrorCode(string name, ushort value)
    {
      return KVP(name, FormatBluegigaErrorCode(value));
    }

    KeyValuePair<string, string> KVPHex(string name, byte[] value)
    {
      return KVP(name, Helper.ByteArrayToHexString(value));
    }

    /// <summary>
    /// Pads to two digits only, so 5 becomes "0x05" while 0x1234 stays "0x1234" at full width.
    /// </summary>
    KeyValuePair<string, string> KVPHex(string name, ushort value)
    {
      return KVP(name, "0x" + Convert.ToString(value, 16).PadLeft(2, '0'));
    }

    /// <summary>
    /// Takes long so byte or ushort flags widen to it with no cast; 5 becomes "0b101" and 0 becomes
    /// "0b0", with no leading zeros kept.
    /// </summary>
    KeyValuePair<string, string> KVPBinary(string name, long value)
    {
      return KVP(name, "0b" + Convert.ToString(value, 2));
    }

    /// <summary>
    /// Static and read-only in use, so one table is shared by every instance; a code not listed
    /// here is still printed, just without a message.
    /// </summary>
    static Dictionary<ushort, string> _errorStrings = new Dictionary<ushort, string>
    {
      { 0x0000, "Success" },
      { 0x0180, "Invalid Parameter" },
      { 0x0181, "Device in wrong state" },
      { 0x0182, "Out of memory- Device has ran out of memory" },
      { 0x0183, "Feature not implemented" },
      { 0x0184, "Command not recognized" },
      { 0x0185, "Timeout" },
      { 0x0186, "Not Connected" },
      { 0x0187, "Command would cause an underflow or overflow error" },
      { 0x0188, "User attribute was accessed through API which is not supported" },
      { 0x018A, "Command Too Long" },
      { 0x018B, "Bonding procedure can't be started because device has no space left for bond." },
      { 0x018C, "Script Overflow- Module was reset due to script stack overflow." },
      { 0x0205, "Authentication Failure" },
      { 0x0206, "Pin or key missing" },
      { 0x0207, "Memory Capacity Exceeded- Controller is out of memory" },
      { 0x0208, "Connection timeout" },
      { 0x0209, "Connection limit exceeded" },
      { 0x020C, "Command disallowed due to controller state" },
      { 0x0212, "Invalid command parameters" },
      { 0x0213, "Remote user terminated connection" },
      { 0x0216, "Connection terminated by local host" },
      { 0x0222, "LL Response Timeout" },
      { 0x0228, "LL Instant Passed" },
      { 0x023A, "Controller Busy" },
      { 0x023B, "Unacceptable Connection Interval" },
      { 0x023C, "Direct Advertising Timeout" },
      { 0x023D, "Mount Failure" },
      { 0x023E, "Connection Failed to be Established" },
      { 0x0401, "Invalid Handle " },
      { 0x0402, "Read Not Permitted" },
      { 0x0403, "Write Not Permitted" },
      { 0x0404, "Invalid PDU" },
      { 0x0405, "Insufficient Authentication" },
      { 0x0406, "Request Not Supported" },
      { 0x0407, "Invalid Offset" },
      { 0x0408, "Insufficient Authorization" },
      { 0x0409, "Prepare Queue Full" },
      { 0x040A, "Attribute Not Found" },
      { 0x040B, "Attribute Too Long" },
      { 0x040C, "Insufficient Encryption Key Size" },
      { 0x040D, "Invalid Attribute Value Length " },
      { 0x040E, "Unlikely Error" },
      { 0x040F, "Insufficient Encryption" },
      { 0x0410, "Unsupported Group Type" },
      { 0x0411, "Insufficient Resources" },
      { 0x0480, "Application Defined Error" }
    };
    /// <summary>
    /// Public and static, so other code can format result codes the same way as these log lines.
    /// </summary>
    public static string FormatBluegigaErrorCode(ushort code)
    {
      // A known code gets its message in brackets with no space before it; an unknown code gets an
      // empty suffix.
      var errorString = (_errorStrings.ContainsKey(code)) ? "(" + _errorStrings[code] + ")" : "";
      // Convert.ToString with base 16 gives lowercase digits padded to four, so 0x018A prints as
      // "0x018a(Command Too Long)" and 0x0300, not in the table, prints as just "0x0300".
      return "0x" + Convert.ToString(code, 16).PadLeft(4, '0') + errorString;
    }
  }
}
