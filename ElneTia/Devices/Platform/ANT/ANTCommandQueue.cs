/*
 * Runs ANT commands one at a time in arrival order. Enqueue adds a command and starts it if none
 * is running, and the Success or Error subscription made for each command cleans it up and starts
 * the next. Trainer-mode commands collapse so only the newest waits, and one that fails is
 * requeued unless a newer one is waiting. Starting a channel close purges queued commands that
 * would use that channel before it reopens, and PrepareToCloseChannel lets callers purge ahead of
 * a close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.ANT {
    [Preserve(AllMembers = true)]
    public class ANTCommandQueue : IANTCommandQueue
    {
        private readonly Queue<IANTCommand> _queue = new Queue<IANTCommand>();
        private readonly IFileLogger _fileLogger;
        /// <summary>
        /// Set from dequeuing a command until its Success or Error handler has cleaned it up;
        /// ExecuteNext returns early while it is true.
        /// </summary>
        private volatile bool _executing = false;
        private IDisposable _errorSubscription;
        private IDisposable _successSubscription;
        private IANTCommand _currentCommand;

        public ANTCommandQueue(IFileLogger fileLogger)
        {
            _fileLogger = fileLogger;
        }

        /// <summary>
        /// Aborting the current command and disposing its subscriptions keeps any later outcome of
        /// that command from starting another one.
        /// </summary>
        public void Clear() {
            _queue.Clear();
            _executing = false;
            CleanUpCommand();
        }

        /// <summary>
        /// With trainer-mode commands T1 and T2 waiting, enqueuing T3 removes both, so T3 is the
        /// only one left.
        /// </summary>
        public void Enqueue(IANTCommand command) {
            lock (_queue) {
                if (command is ITrainerModeCommand && _queue.OfType<ITrainerModeCommand>().Any())
                    RemoveQueuedMessages(c => c is ITrainerModeCommand);

                _fileLogger.WriteLine($"{command} Enqueued - {_queue.Count} messages ahead", GetType().Name);
                _queue.Enqueue(command);
                ExecuteNext();
            }
        }

        /// <summary>
        /// Returns true when a queued open for the channel was removed, meaning the channel was
        /// still waiting to be opened; queued channel commands for it are removed either way.
        /// </summary>
        public bool PrepareToCloseChannel(byte channel) {
            bool channelWasNeverOpened = false;
            RemoveQueuedMessages(command => {
                if ((command as ANTCommandOpeningChannel)?.Channel == channel) {
                    channelWasNeverOpened = true;
                    return true;
                }

                return (command as IChannelAntCommand)?.Channel == channel;
            });

            return channelWasNeverOpened;
        }

        /// <summary>
        /// Callers reach here only with at least one queued command, since Enqueue has just added
        /// one and PrepareToExecuteNext checks first. Subscriptions come before Execute because a
        /// command can finish synchronously inside it.
        /// </summary>
        protected void ExecuteNext() {
            lock (_queue) {
                if (_executing) return;
                _executing = true;
                _currentCommand = _queue.Dequeue();
                if ((_currentCommand as ANTCommandClosingChannel)?.Channel is {} channelToBeClosed) 
                    RemoveQueuedCommandsExpectingOpenChannel(channelToBeClosed);
                _successSubscription = _currentCommand.Success.
                    ObserveOn(Scheduler.Immediate).
                    Subscribe(_ => {
                        _fileLogger.WriteLine($"{_currentCommand} SUCCESS.", GetType().Name);
                        CleanUpCommand();
                        PrepareToExecuteNext();
                    });
                _errorSubscription = _currentCommand.Error.
                    ObserveOn(Scheduler.Immediate).
                    Subscribe(_ => {
                        // ErrorMessage is logged before CleanUpCommand, whose Abort clears it. The
                        // requeued command only waits in the queue because _executing is still
                        // true, and the nested lock is reentrant on this thread.
                        _fileLogger.WriteLine($"{_currentCommand} ERROR: {_currentCommand.ErrorMessage}", GetType().Name);
                        lock (_queue) {
                            if (_currentCommand is ITrainerModeCommand && !_queue.OfType<ITrainerModeCommand>().Any()) {
                                _fileLogger.WriteLine($"{_currentCommand} Requeueing", GetType().Name);
                                Enqueue(_currentCommand);
                            }

                            CleanUpCommand();
                            PrepareToExecuteNext();
                        }
                    });
                _fileLogger.WriteLine($"{_currentCommand} Executing - {_queue.Count} messages still waiting", GetType().Name);
                _currentCommand.Execute();
            }
        }

        /// <summary>
        /// Closing channel 3 with [Use(3), Open(3), Use(3)] queued leaves [Open(3), Use(3)]; uses
        /// after the reopen are kept and logged as warnings.
        /// </summary>
        private void RemoveQueuedCommandsExpectingOpenChannel(byte channelToBeClosed) {
            bool sawChannelReOpened = false;
            RemoveQueuedMessages(queuedMessage => {
                var openCommand = queuedMessage as ANTCommandOpeningChannel;
                if (openCommand?.Channel == channelToBeClosed) {
                    sawChannelReOpened = true;
                    TrackingLastFileLogger.Log($"Warning- unexpectedly running close channel " +
                                       $"on channel that has command queued to open the channel {queuedMessage}.", GetType().Name);
                    return false;
                }

                bool commandUsedChannelToBeClosed = (queuedMessage as ANTCommandUsingChannel)?.Channel == channelToBeClosed;
                if (commandUsedChannelToBeClosed) {
                    if (sawChannelReOpened) {
                        TrackingLastFileLogger.Log($"Warning- unexpectedly running close channel " +
                                                   $"on channel that has command queued after the channel is re-opened: {queuedMessage}.", GetType().Name);
                        return false;
                    }
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Runs inside the command's own handlers; Abort resets the command, and Execute rebuilds
        /// its messages if it was requeued.
        /// </summary>
        private void CleanUpCommand() {
            _successSubscription?.Dispose();
            _successSubscription = null;
            _errorSubscription?.Dispose();
            _errorSubscription = null;
            _currentCommand?.Abort();
            _currentCommand = null;
        }

        /// <summary>
        /// _executing is cleared first so ExecuteNext is free to start the next queued command.
        /// </summary>
        protected void PrepareToExecuteNext() {
            lock (_queue) {
                _executing = false;
                if (_queue.Any()) {
                    ExecuteNext();
                }
            }
        }

        /// <summary>
        /// The queue is rebuilt without matching commands while the remaining ones keep their
        /// order.
        /// </summary>
        private void RemoveQueuedMessages(Func<IANTCommand, bool> purgeTest) {
            var messagesToKeep = new Queue<IANTCommand>();
            while (_queue.Any()) {
                var queuedMessage = _queue.Dequeue();
                if (!purgeTest(queuedMessage)) messagesToKeep.Enqueue(queuedMessage);
            }

            while (messagesToKeep.Any()) _queue.Enqueue(messagesToKeep.Dequeue());
        }
    }
}
