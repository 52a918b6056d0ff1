/*
 * Requests the module's counters, and any response to the get-counters command counts as
 * completion.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.System;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandSystemGetCounters : IBluegigaCommand
	{
		public string GetLogString()
		{
			return "BLECommandSystemGetCounters()";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandSystemGetCounters();
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// The counter values in the response are dropped and 0 is emitted, so callers that
			// need them must read the event elsewhere.
			return Observable.FromEventPattern<GetCountersEventHandler, object, GetCountersEventArgs>(h => bgLib.BLEResponseSystemGetCounters += h, h => bgLib.BLEResponseSystemGetCounters -= h)
							 .Select(e => (ushort)0);
		}
	}
}
