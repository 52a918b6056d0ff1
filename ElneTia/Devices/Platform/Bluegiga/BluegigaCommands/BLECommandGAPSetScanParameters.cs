/*
 * Sets the scan interval, scan window and active flag used for later scans. The three values are
 * stored at construction and handed to BGLib unchanged.
 */
using System;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Responses.GAP;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public class BLECommandGAPSetScanParameters : IBluegigaCommand
	{
		/// <summary>
		/// Interval and window are raw ushort values. Nothing here checks that the window fits
		/// within the interval.
		/// </summary>
		private readonly ushort _scanInterval;
		private readonly ushort _scanWindow;
		private readonly byte _active;

		public BLECommandGAPSetScanParameters(ushort scan_interval, ushort scan_window, byte active)
		{
			_scanInterval = scan_interval;
			_scanWindow = scan_window;
			_active = active;
		}

		public string GetLogString()
		{
			return $"BLECommandGAPSetScanParameters(scan_interval:{_scanInterval}, scan_window:{_scanWindow}, active:{_active})";
		}

		public byte[] GetRaw(BGLib bgLib)
		{
			return bgLib.BLECommandGAPSetScanParameters(_scanInterval, _scanWindow, _active);
		}

		public IObservable<ushort> IsFinished(BGLib bgLib)
		{
			// The response result passes through unfiltered, so the caller has to act on a nonzero
			// value.
			return Observable.FromEventPattern<SetScanParametersEventHandler, object, SetScanParametersEventArgs>(h => bgLib.BLEResponseGAPSetScanParameters += h, h => bgLib.BLEResponseGAPSetScanParameters -= h)
							 .Select(e => e.EventArgs.result);
		}
	}
}
