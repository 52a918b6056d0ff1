/*
 * Assigns ANT channel numbers to device ids and queues the commands that open and close those
 * channels. A dictionary maps each id to its channel, and a list holds channels whose close
 * command is still pending so they are not handed out again before closing finishes. Both are
 * guarded by locking the dictionary, including inside close-command callbacks. GetOrOpenChannel
 * registers an id on the lowest free channel and queues an open command built by the caller.
 * CloseChannel unregisters the id and queues a close command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;


namespace ElneTia.Devices.Platform.ANT
{
    public class AntChannelTracker : IAntChannelTracker
    {
        private readonly IDictionary<string, byte> _channelsInUse = new Dictionary<string, byte>();
        private readonly List<byte> _channelsBeingClosed = new List<byte>();
        protected readonly IANTHardwareConnector _antHardwareConnector;
        private readonly IANTCommandQueue _queue;

        public AntChannelTracker
        (
            IANTHardwareConnector antHardwareConnector,
            IANTCommandQueue commandQueue
        )
        {
            _antHardwareConnector = antHardwareConnector;
            _queue = commandQueue;
        }

        public byte? GetChannelFor(string id)
        {
            byte? channelNumber;
            lock (_channelsInUse)
            {
                channelNumber = _channelsInUse.ContainsKey(id)
                    ? _channelsInUse[id]
                    : (byte?)null;
            }

            return channelNumber;
        }

        /// <summary>
        /// Reverse lookup by linear scan. With no match, FirstOrDefault yields a default pair, so
        /// the result is null.
        /// </summary>
        public string GetIdForChannel(byte channel)
        {
            lock (_channelsInUse)
            {
                var match = _channelsInUse.FirstOrDefault(kvp => kvp.Value == channel);
                return match.Key;
            }
        }

        /// <summary>
        /// Returns true both when the id already has a channel (no command is queued) and when a
        /// new channel was registered and its open command queued. Returns false only when no
        /// channel is free.
        /// </summary>
        public bool GetOrOpenChannel(string id, Func<byte, IANTCommand> openChannelCommandFactory)
        {
            lock (_channelsInUse)
            {
                if (_channelsInUse.ContainsKey(id))
                {
                    return true;
                }

                byte? lowestUnusedChannelNo = RegisterChannel(id);
                if (lowestUnusedChannelNo.HasValue)
                {
                    var cmd = openChannelCommandFactory((byte)lowestUnusedChannelNo);
                    _queue.Enqueue(cmd);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The id is unregistered at once, so GetChannelFor returns null even while the close
        /// command is pending. onFinished runs immediately when the id had no channel or when
        /// PrepareToCloseChannel returns true, and in that case no close command is sent.
        /// </summary>
        public void CloseChannel(string id, Func<byte, ANTCommand> closeChannelCommandFactory, Action onFinished = null)
        {
            lock (_channelsInUse)
            {
                if (!_channelsInUse.ContainsKey(id))
                {
                    onFinished?.Invoke();
                    return;
                }

                var channelToClose = _channelsInUse[id];
                _channelsInUse.Remove(id);

                if (_queue.PrepareToCloseChannel(channelToClose))
                {
                    onFinished?.Invoke();
                    return;
                }

                _channelsBeingClosed.Add(channelToClose);

                var closeCmd = closeChannelCommandFactory(channelToClose);
                closeCmd.Success.Subscribe(
                    (_) =>
                    {
                        // Takes the lock again because this callback can run after CloseChannel
                        // has released it.
                        lock (_channelsInUse)
                        {
                            _channelsBeingClosed.RemoveAll(val => val == channelToClose);
                        }
                        onFinished?.Invoke();
                        // The captured callback is shared by the success and error handlers.
                        // Clearing it keeps onFinished from running twice if both fire.
                        onFinished = null;
                    }
                );

                closeCmd.Error.Subscribe(
                    _ =>
                    {
                        TrackingLastFileLogger.Log(
                            $"CloseChannelCommand failed for {channelToClose}.",
                            GetType().Name
                        );
                        onFinished?.Invoke();
                        onFinished = null;
                    }
                );

                _queue.Enqueue(closeCmd);
            }
        }

        /// <summary>
        /// Drops all queued commands together with every assignment, so every channel number
        /// becomes free again.
        /// </summary>
        public void ClearChannelAssignments()
        {
            lock (_channelsInUse)
            {
                _queue.Clear();
                _channelsInUse.Clear();
                _channelsBeingClosed.Clear();
            }
        }

        /// <summary>
        /// Runs only inside the lock taken by GetOrOpenChannel, which guards both collections it
        /// reads and the dictionary it writes.
        /// </summary>
        private byte? RegisterChannel(string id)
        {
            if (_antHardwareConnector.ChannelCount < 1)
            {
                TrackingLastFileLogger.Log(
                    $"Error: No channels available as ChannelCount is {_antHardwareConnector.ChannelCount}.",
                    GetType().Name
                );

                return null;
            }

            // With ChannelCount 8 the candidates are 0 through 6. Channels in use or still closing
            // are removed, and the lowest remaining one is taken.
            var availableChannelIndexes = Enumerable.Range(0, _antHardwareConnector.ChannelCount - 1)
                .Where(c => !_channelsInUse.Values.Contains((byte)c))
                .Where(c => !_channelsBeingClosed.Contains((byte)c))
                .ToArray();

            if (!availableChannelIndexes.Any())
            {
                TrackingLastFileLogger.Log(
                    $"No channels available - {_channelsInUse.Count} channels in use and {_channelsBeingClosed.Count} are being closed.",
                    GetType().Name
                );
                return null;
            }

            var lowestUnusedChannelNo = (byte)availableChannelIndexes.First();
            _channelsInUse.Add(id, lowestUnusedChannelNo);

            return lowestUnusedChannelNo;

        }
    }
}
