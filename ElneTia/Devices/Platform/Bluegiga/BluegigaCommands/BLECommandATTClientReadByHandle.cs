/*
 * Reads one attribute by handle on a connection and signals when the read ends. IsFinished merges
 * three sources into a stream of codes: a nonzero response to the command, an attribute-value
 * event for the same connection and handle (mapped to 0), and the connection closing, which yields
 * the disconnect reason.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Responses.ATTClient;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandATTClientReadByHandle : BluegigaChannelCommand, IBluegigaCommand
	{
		private readonly ReadByHandleEventHandler _storedDelegate;
		private readonly ushort _chrhandle;

		public BLECommandATTClientReadByHandle(byte connection, ushort chrhandle)
: base(connection)
		{
			_chrhandle = chrhandle;
		}

		public override string GetLogString()
		{
			return $"BLECommandATTClientReadByHandle(connection:{Channel}, chrhandle:{_chrhandle})";
		}

		public override byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandATTClientReadByHandle(Channel, _chrhandle);
		}

		public override IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// A response result of 0 is dropped, because success is reported later by the value
			// event.
			var commandResponseObservable
			= Observable.FromEventPattern<ReadByHandleEventHandler, object, ReadByHandleEventArgs>(h => bgLib.BLEResponseATTClientReadByHandle += h, h => bgLib.BLEResponseATTClientReadByHandle -= h)
						.Where(e => e.EventArgs.connection == Channel && e.EventArgs.result != 0)
						.Select(e => e.EventArgs.result);

			// Matching both the connection and the handle keeps a value from another read or
			// another link from ending this command. Only 0 is emitted, never the value itself.
			var valueResultObservable = Observable.FromEventPattern<AttributeValueEventHandler, object, AttributeValueEventArgs>(h => bgLib.BLEEventATTClientAttributeValue += h, h => bgLib.BLEEventATTClientAttributeValue -= h)
												  .Where(e => e.EventArgs.connection == Channel && e.EventArgs.atthandle == _chrhandle)
												  .Select(e => (ushort)0);

			return commandResponseObservable.Merge(valueResultObservable)
											.Merge(ChannelClosedObservable(bgLib));
		}
	}
}
