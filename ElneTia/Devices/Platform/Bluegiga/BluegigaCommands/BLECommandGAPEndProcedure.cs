/*
 * Stops the GAP procedure that is running and finishes on the response to that command.
 */
using System;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.GAP;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandGAPEndProcedure : IBluegigaCommand
	{
		public string GetLogString()
		{
			return "BLECommandGAPEndProcedure()";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandGAPEndProcedure();
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// No filter applies because the command is not tied to a connection, and the response
			// result is emitted as is.
			return Observable.FromEventPattern<EndProcedureEventHandler, object, EndProcedureEventArgs>(h => bgLib.BLEResponseGAPEndProcedure += h, h => bgLib.BLEResponseGAPEndProcedure -= h)
							 .Select(e => e.EventArgs.result);
		}
	}
}
