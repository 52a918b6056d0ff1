/*
 * Ends one connection. GetRaw encodes the command for the stored channel, and IsFinished reports
 * either a nonzero response result or the reason carried by that channel's disconnected event.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.Connection;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	/// <summary>
	/// Terminates the specified connection
	/// </summary>
	public class BLECommandConnectionDisconnect : BluegigaChannelCommand, IBluegigaCommand
	{
		public BLECommandConnectionDisconnect(byte connection)
: base(connection)
		{
		}

		public override string GetLogString()
		{
			return $"BLECommandConnectionDisconnect(connection:{Channel})";
		}

		public override byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandConnectionDisconnect(Channel);
		}

		public override IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// An accepted request (result 0) yields nothing here, so the command finishes only
			// when the link-closed event arrives and its reason code is emitted.
			return Observable.FromEventPattern<DisconnectEventHandler, object, DisconnectEventArgs>(h => bgLib.BLEResponseConnectionDisconnect += h, h => bgLib.BLEResponseConnectionDisconnect -= h)
							 .Where(e => e.EventArgs.connection == Channel && e.EventArgs.result != 0)
							 .Select(e => e.EventArgs.result)
							 .Merge(ChannelClosedObservable(bgLib));
		}
	}
}
