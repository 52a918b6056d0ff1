/*
 * Asks the module for the signal strength of one connection and treats any response for that
 * connection as completion.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.Connection;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	internal class BLECommandConnectionGetRssi : BluegigaChannelCommand
	{
		public BLECommandConnectionGetRssi(byte channel)
: base(channel)
		{
		}

		public override string GetLogString()
		{
			return $"BLECommandConnectionGetRssi(connection:{Channel})";
		}

		public override byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandConnectionGetRssi(Channel);
		}

		public override IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// Every matching response maps to 0, so the RSSI value is not carried in this stream.
			// Unlike the other channel commands, no disconnect event is merged, so a dropped link
			// does not end it.
			return Observable.FromEventPattern<GetRssiEventHandler, object, GetRssiEventArgs>(h => bgLib.BLEResponseConnectionGetRssi += h, h => bgLib.BLEResponseConnectionGetRssi -= h)
							 .Where(e => (e.EventArgs.connection == Channel))
							 .Select(e => (ushort)0);
		}
	}
}
