/*
 * Bluegiga library wrapper that routes each outgoing command to one of several
 * BluegigaCommandQueue instances. Commands tied to a channel go to that channel's queue, and all
 * others go to one main queue. The main queue is open from construction. A channel queue opens
 * when a connection status event with flags equal to 5 arrives for it and closes on disconnection.
 * Channel commands sent before that point are dropped unless they are disconnects.
 */
using System.Collections.Generic;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;
using ElneTia.Devices.Studio.Bluegiga;

namespace ElneTia.Devices.Platform.Bluegiga
{
	public class QueuedBGLib : LoggedBGLib
	{
		readonly BluegigaCommandQueue _mainCommandQueue;
		/// <summary>
		/// Queues are created on demand by GetChannelQueue and keyed by the channel byte widened to
		/// int. Entries are never removed.
		/// </summary>
		readonly Dictionary<int, BluegigaCommandQueue> _channelCommandQueues = new Dictionary<int, BluegigaCommandQueue>();

		public QueuedBGLib(IBluegigaRecorder recorder) : base(recorder)
		{
			_mainCommandQueue = new BluegigaCommandQueue(this, "Main command queue");
			_mainCommandQueue.AllowCommands();

			BLEEventConnectionStatus += (s, e) =>
			{
				if (e.flags == 5)
					GetChannelQueue(e.connection).AllowCommands();
			};

			BLEEventConnectionDisconnected += (s, e) =>
			{
				// Closing the queue also discards that channel's pending commands.
				GetChannelQueue(e.connection).DisallowCommands();
			};
		}

		public void SendCommand(IBluegigaDongleConnection connection, IBluegigaCommand command)
		{
			// Main command queue looks after commands that are not tied to a connection
			var queue = _mainCommandQueue;

			// Channel command queue looks after commands for a specific connection
			if (command is BluegigaChannelCommand cchannel)
				queue = GetChannelQueue(cchannel.Channel);

			queue.SendCommand(connection, command);
		}

		/// <summary>
		/// Every queue is cleared and closed, and then only the main queue is reopened. Channel
		/// queues stay closed until their next qualifying status event.
		/// </summary>
		public void ResetQueueState()
		{
			_mainCommandQueue.ResetQueueState();
			foreach (var queue in _channelCommandQueues.Values)
				queue.ResetQueueState();

			_mainCommandQueue.AllowCommands();
		}

		BluegigaCommandQueue GetChannelQueue(byte channel)
		{
			// The first use of a channel, say 3, creates "Channel 3 command queue". Later calls
			// return that same instance.
			if (!_channelCommandQueues.ContainsKey(channel))
				_channelCommandQueues[channel] = new BluegigaCommandQueue(this, string.Format("Channel {0} command queue", channel));

			return _channelCommandQueues[channel];
		}
	}
}
