/*
 * Requests the module's info and finishes on the get-info response.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.System;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandSystemGetInfo : IBluegigaCommand
	{
		public string GetLogString()
		{
			return "BLECommandSystemGetInfo";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandSystemGetInfo();
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// No result code is read from the response, so 0 is emitted and the info fields are
			// not passed on.
			return Observable.FromEventPattern<GetInfoEventHandler, object, GetInfoEventArgs>(h => bgLib.BLEResponseSystemGetInfo += h, h => bgLib.BLEResponseSystemGetInfo -= h)
							 .Select(e => (ushort)0);
		}
	}
}
