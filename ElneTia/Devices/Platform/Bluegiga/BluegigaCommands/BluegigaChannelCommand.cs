/*
 * Base for commands bound to one connection handle. It stores the handle in Channel and offers two
 * shared completion streams that subclasses merge into IsFinished: the ATT procedure-completed
 * event and the connection-disconnected event, each filtered to one connection. Instance overloads
 * use Channel, and the static ones take any handle so code without a command object can watch the
 * same events.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Events.Connection;

namespace ElneTia.Devices.Platform.Bluegiga.BluegigaCommands
{
	public abstract class BluegigaChannelCommand : IBluegigaCommand
	{
		/// <summary>
		/// Connection handle that every event filter below compares against.
		/// </summary>
		public readonly byte Channel;

		public BluegigaChannelCommand(byte channel)
		{
			Channel = channel;
		}

		public abstract string GetLogString();
		public abstract byte[] GetRaw(BGLib bgLib);
		public abstract IObservable<ushort> IsFinished(BGLib bgLib);

		public IObservable<ushort> AttProcedureCompletedObservable(BGLib bgLib)
		{
			return AttProcedureCompletedObservable(bgLib, Channel);
		}


		/// <summary>
		/// Emits the procedure's result code each time a procedure on the given connection
		/// completes. Rx attaches the BGLib handler only while the stream is subscribed and removes
		/// it on disposal.
		/// </summary>
		public static IObservable<ushort> AttProcedureCompletedObservable(BGLib bgLib, byte channel)
		{
			return Observable.FromEventPattern<ProcedureCompletedEventHandler, object, ProcedureCompletedEventArgs>(h => bgLib.BLEEventATTClientProcedureCompleted += h, h => bgLib.BLEEventATTClientProcedureCompleted -= h)
							 .Where(cpc => cpc.EventArgs.connection == channel)
							 .Select(e => e.EventArgs.result);
		}

		public IObservable<ushort> ChannelClosedObservable(BGLib bgLib)
		{
			return ChannelClosedObservable(bgLib, Channel);
		}

		/// <summary>
		/// Emits the disconnect reason rather than a command result, so the same ushort stream can
		/// end a waiting command when the link drops.
		/// </summary>
		public static IObservable<ushort> ChannelClosedObservable(BGLib bgLib, byte channel)
		{
			return Observable.FromEventPattern<DisconnectedEventHandler, object, DisconnectedEventArgs>(h => bgLib.BLEEventConnectionDisconnected += h, h => bgLib.BLEEventConnectionDisconnected -= h)
							 .Where(cd => cd.EventArgs.connection == channel)
							 .Select(e => e.EventArgs.reason);
		}
	}
}
