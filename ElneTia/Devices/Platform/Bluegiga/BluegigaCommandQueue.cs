/*
 * Serialises Bluegiga commands so that at most one is in flight at a time. SendCommand appends to
 * a FIFO list, and TryToSendNextCommand starts the head command only when none is current. When
 * that command's IsFinished stream yields its first result, the queue advances again. A flag gates
 * new commands, and AllowCommands must be called before ordinary commands are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;

namespace ElneTia.Devices.Platform.Bluegiga
{
	class BluegigaCommandQueue
	{
		readonly LoggedBGLib _bglib;
		readonly string _name;
		readonly List<IBluegigaCommand> _commandQueue = new List<IBluegigaCommand>();
		IBluegigaCommand _currentCommand;
		IDisposable _currentCommandSubscription;
		bool _allowsCommands;

		public BluegigaCommandQueue(LoggedBGLib bglib, string name)
		{
			_bglib = bglib;
			_name = name;
		}

		public void AllowCommands()
		{
			_allowsCommands = true;
		}

		public void DisallowCommands()
		{
			_allowsCommands = false;
			_commandQueue.Clear();
			_currentCommand = null;
			_currentCommandSubscription?.Dispose();
		}

		public void SendCommand(IBluegigaDongleConnection connection, IBluegigaCommand command)
		{
			// A disconnect command gets past the gate even when the queue is closed. It first
			// clears the queue and then runs on its own.
			bool isDisconnect = command is BLECommandConnectionDisconnect;

			// Commands that arrive while the queue is closed are silently dropped. The only
			// exception is a disconnect.
			if (!_allowsCommands && !isDisconnect)
				return;

			// Closing empties the queue, so the disconnect becomes the only queued command. The
			// queue then stays closed until AllowCommands is called again.
			if (isDisconnect)
				DisallowCommands();

			// Ditch the hello attempt if one is already queued
			if (!(command is BLECommandSystemHello && _commandQueue.LastOrDefault() is BLECommandSystemHello))
				_commandQueue.Add(command);

			TryToSendNextCommand(connection);
		}

		void TryToSendNextCommand(IBluegigaDongleConnection connection)
		{
			// If a command is still running, the new command just waits in the list. It starts
			// from the completion callback below.
			if (_currentCommand == null && _commandQueue.Any())
			{
				var command = _commandQueue.First();
				_commandQueue.RemoveAt(0);
				_currentCommand = command;
				// Subscribing before the command is sent lets a result raised during the send
				// still be seen. Take(1) makes only the first result free the slot. A non-zero
				// result is logged, but the next command still starts.
				_currentCommandSubscription = _currentCommand.IsFinished(_bglib).Take(1).Subscribe(result =>
				{
					if (result != 0)
						Log($"{_name} saw failure result {LoggedBGLib.FormatBluegigaErrorCode(result)} from command {command.GetLogString()}.");

					_currentCommandSubscription?.Dispose();
					_currentCommandSubscription = null;
					_currentCommand = null;

					TryToSendNextCommand(connection);
				});

				string queuedCommandSuffix = _commandQueue.Any()
					? $" with queued commands: {string.Join(", ", _commandQueue.Select(c => c.GetLogString()))}"
					: "";

				Log($"{_name} is initiating command {command.GetLogString()}{queuedCommandSuffix}.");

				_bglib.SendCommand(connection, command);
			}
			else if (_currentCommand != null)
			{
				string queuedCommandSuffix = _commandQueue.Any()
					? $" with queued commands: {string.Join(", ", _commandQueue.Select(c => c.GetLogString()))}"
					: "";

				Log($"{_name} is already running {_currentCommand.GetLogString()}{queuedCommandSuffix}.");
			}
		}

		/// <summary>
		/// Unlike DisallowCommands, this also nulls the stored subscription, leaving the queue
		/// fully idle and closed.
		/// </summary>
		public void ResetQueueState()
		{
			_currentCommandSubscription?.Dispose();
			_currentCommandSubscription = null;

			_currentCommand = null;
			_commandQueue.Clear();
			_allowsCommands = false;
		}

		void Log(string message)
		{
			_bglib.Log(message);
		}
	}
}
