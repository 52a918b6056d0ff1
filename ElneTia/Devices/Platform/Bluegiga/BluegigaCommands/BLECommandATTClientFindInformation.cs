/*
 * Sends an ATT find-information request for a handle range on one connection and reports when it
 * ends. GetRaw passes the stored connection and range to BGLib for encoding. IsFinished merges
 * three sources into one stream of ushort codes: a nonzero command response, the
 * procedure-completed event for this connection, and that connection closing.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Responses.ATTClient;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandATTClientFindInformation : BluegigaChannelCommand, IBluegigaCommand
	{
		private readonly ushort _start;
		private readonly ushort _end;

		public BLECommandATTClientFindInformation(byte connection, ushort start, ushort end)
: base(connection)
		{
			this._start = start;
			this._end = end;
		}

		public override string GetLogString()
		{
			return $"BLECommandATTClientFindInformation(connection:{Channel}, start:{_start}, end:{_end})";
		}

		public override byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandATTClientFindInformation(Channel, _start, _end);
		}

		public override IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// A zero response only means the request was accepted, so it is filtered out and
			// completion waits for this connection's procedure-completed event.
			return Observable.FromEventPattern<FindInformationEventHandler, object, FindInformationEventArgs>(h => bgLib.BLEResponseATTClientFindInformation += h, h => bgLib.BLEResponseATTClientFindInformation -= h)
							 .Where(e => e.EventArgs.connection == Channel && e.EventArgs.result != 0)
							 .Select(e => e.EventArgs.result)
							 .Merge(AttProcedureCompletedObservable(bgLib))
							 .Merge(ChannelClosedObservable(bgLib));
		}
	}
}
