/*
 * Starts a direct connection to one peer address with the given connection interval range, timeout
 * and latency. The parameters are stored unchanged and passed to BGLib in the same order by
 * GetRaw. GetLogString prints the address as hex through Helper. Completion comes from the
 * connect-direct response, whatever its result.
 */
using System;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.GAP;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandGAPConnectDirect : IBluegigaCommand
	{
		/// <summary>
		/// The array reference is kept as given, so any change the caller makes after construction
		/// shows up in the sent bytes and in the log.
		/// </summary>
		private readonly byte[] _address;
		private readonly byte _addrType;
		private readonly ushort _connIntervalMin;
		private readonly ushort _connIntervalMax;
		private readonly ushort _timeout;
		private readonly ushort _latency;

		public BLECommandGAPConnectDirect(byte[] address, byte addr_type, ushort conn_interval_min,
			ushort conn_interval_max, ushort timeout, ushort latency)
		{
			_address = address;
			_addrType = addr_type;
			_connIntervalMin = conn_interval_min;
			_connIntervalMax = conn_interval_max;
			_timeout = timeout;
			_latency = latency;
		}

		public string GetLogString()
		{
			return
				$"BLECommandGAPConnectDirect(address:{Helper.ByteArrayToHexString(_address)}, addr_type:{_addrType}, conn_interval_min:{_connIntervalMin}, conn_interval_max:{_connIntervalMax}, timeout:{_timeout}, latency:{_latency})";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandGAPConnectDirect(_address, _addrType, _connIntervalMin, _connIntervalMax, _timeout, _latency);
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// No connection filter applies because no connection handle exists yet. The raw result
			// is emitted, including 0, so callers must tell success from failure themselves.
			return Observable.FromEventPattern<ConnectDirectEventHandler, object, ConnectDirectEventArgs>(h => bgLib.BLEResponseGAPConnectDirect += h, h => bgLib.BLEResponseGAPConnectDirect -= h)
							 .Select(e => e.EventArgs.result);
		}
	}
}
