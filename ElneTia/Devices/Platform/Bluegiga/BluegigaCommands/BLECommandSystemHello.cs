/*
 * Sends a hello to the module and finishes as soon as it answers.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.System;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandSystemHello : IBluegigaCommand
	{
		public string GetLogString()
		{
			return "BLECommandSystemHello()";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandSystemHello();
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// No filter or result applies here: any hello response counts as success and yields 0.
			return Observable.FromEventPattern<HelloEventHandler, object, HelloEventArgs>(h => bgLib.BLEResponseSystemHello += h, h => bgLib.BLEResponseSystemHello -= h)
							 .Select(e => (ushort)0);
		}
	}
}
