/*
 * Starts device discovery in the given mode and finishes on the module's response to the discover
 * command.
 */
using System;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.GAP;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandGAPDiscover : IBluegigaCommand
	{
		private readonly byte _mode;

		public BLECommandGAPDiscover(byte mode)
		{
			_mode = mode;
		}

		public string GetLogString()
		{
			return $"BLECommandGAPDiscover(mode:{_mode})";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandGAPDiscover(_mode);
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// Every response is forwarded with its result, 0 included. The stream only ends the
			// command and does not carry discovered devices.
			return Observable.FromEventPattern<DiscoverEventHandler, object, DiscoverEventArgs>(h => bgLib.BLEResponseGAPDiscover += h, h => bgLib.BLEResponseGAPDiscover -= h)
							 .Select(e => e.EventArgs.result);
		}
	}
}
