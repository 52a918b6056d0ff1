/*
 * Runs one ANT command as an ordered queue of messages that a subclass fills in
 * InitializeMessages. Each message goes out through the hardware connector, and the command moves
 * to the next one when the connector's response stream shows the current one was accepted. Execute
 * resets state and subscribes to responses; for non-channel commands or a channel close it also
 * sends the first message at once. Acknowledged messages are resent after a run of non-matching
 * responses until their retry limit is reached. The outcome is published once on Success or Error,
 * and both subjects are then replaced so the command can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Extensions;
using ANTRef = AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT {
    public abstract class ANTCommand : IANTCommand {
        private readonly IAntConnector _connector;
        private readonly IANTHardwareConnector _antHardwareConnector;
        private IANTMessage _currentMessage;
        private IDisposable _responseReceived;
        private bool _isStopped;

        protected ANTCommand(IAntConnector connector, IANTHardwareConnector antHardwareConnector) {
            _connector = connector;
            _antHardwareConnector = antHardwareConnector;
        }

        /// <summary>
        /// A subscription taken through Success sees only the run that ends next, because DoSuccess
        /// and DoError swap in a fresh subject before they notify.
        /// </summary>
        private ISubject<ANTCommand> _successSubject = new Subject<ANTCommand>();
        public IObservable<IANTCommand> Success => _successSubject;

        private ISubject<ANTCommand> _errorSubject = new Subject<ANTCommand>();
        public IObservable<IANTCommand> Error => _errorSubject;

        protected abstract void InitializeMessages();

        private readonly Queue<IANTMessage> _messages = new Queue<IANTMessage>();

        /// <summary>
        /// State from any earlier run is cleared before InitializeMessages refills the queue, so a
        /// command that runs again (as after a requeue) starts with its full message list and no
        /// stale error.
        /// </summary>
        public virtual void Execute() {
            ErrorMessage = null;
            _currentMessage = null;
            _messages.Clear();
            InitializeMessages();

            _isStopped = false;
            // The subscription is made before anything is sent so no reply to the first message
            // can be missed; Scheduler.Immediate runs the handler synchronously as each response
            // arrives.
            _responseReceived = _connector.ResposeReceived.
                ObserveOn(Scheduler.Immediate).
                Subscribe(ResponseReceived);
            // Other channel commands wait here: _currentMessage is still null, so their first
            // message is sent from ProcessChannelResponse when any response for their channel
            // arrives.
            bool executeImmediately = 
                !(this is IChannelAntCommand) ||
                (this is Commands.CloseChannelCommand);
            if (executeImmediately)
                Scheduler.Immediate.Schedule(ExecuteNext);
        }

        /// <summary>
        /// The subjects are completed only if the run had not already ended, since DoSuccess and
        /// DoError set _isStopped after completing their own subjects.
        /// </summary>
        public virtual void Abort() {
            _responseReceived?.Dispose();
            _responseReceived = null;
            ErrorMessage = null;
            ErrorType = null;
            _currentMessage = null;
            _messages.Clear();

            if (_isStopped) return;
            _isStopped = true;
            _errorSubject.OnCompleted();
            _successSubject.OnCompleted();
        }

        protected void AddMessage(IANTMessage message) {
            _messages.Enqueue(message);
        }

        /// <summary>
        /// Responses that a correlating current message rejects are dropped here, so they never
        /// count toward WaitResponses.
        /// </summary>
        private void ResponseReceived(AntResponse response) {
            if (_currentMessage is IResponseCorrelatingMessage responseCorrelatingMessage &&
                !responseCorrelatingMessage.CorrelatesToResponse(response))
                return;

            if (this is IChannelAntCommand)
                ProcessChannelResponse(response);
            else
                ProcessResponse(response);
        }

        /// <summary>
        /// For non-channel commands only RESPONSE_OR_EVENT_0x40 replies count. An acknowledged
        /// message advances when CheckResponse matches; any other message advances when byte 2 of
        /// the contents is zero and fails with ResponseError otherwise.
        /// </summary>
        private void ProcessResponse(AntResponse response) {
            if (response.ResponseId != (byte) ANTRef.ANTMessageID.RESPONSE_OR_EVENT_0x40)
                return;

            if (_currentMessage is IAcknowledgeMessage)
            {
                var ackMessage = _currentMessage as IAcknowledgeMessage;
                if (!ackMessage.CheckResponse(response))
                {
                    // With the defaults WaitResponses 4 and MaxRetries 5, RetryCount is 1 after
                    // the first send. Each window of four non-matching replies then triggers a
                    // resend until the fifth send, so the error comes after five windows, or 20
                    // such replies.
                    if (++ackMessage.CheckedResponses < ackMessage.WaitResponses) return;
                    ackMessage.CheckedResponses = 0;
                    if (ackMessage.RetryCount >= ackMessage.MaxRetries) 
                        DoError(AntCommandErrorType.RetryCountExceeded,
                            $"{response.MessageId} {response.MessageContents.AsDebugString()} retry count exceeded without acknowledgement from sensor");
                    else 
                        SendCurrentMessage();
                    return;
                }
                ExecuteNext();
            } else if (response.MessageContents[2] == 0)
            {
                ExecuteNext();
            } else DoError(AntCommandErrorType.ResponseError, $"Received error response {response.MessageContents.AsDebugString()} for current message: {_currentMessage}.");
        }

        /// <summary>
        /// Responses for other channels are ignored. For an acknowledged message, a non-matching
        /// reply on this channel is counted and retried as in ProcessResponse. A matching reply, or
        /// any reply on the channel when the current message isn't acknowledged, moves on to the
        /// next message.
        /// </summary>
        private void ProcessChannelResponse(AntResponse response) {
            if (!(this is IChannelAntCommand command))
                return;

            if (_currentMessage is IAcknowledgeMessage ackMessage) {
                if ((response.AntChannel == command.Channel) && !ackMessage.CheckResponse(response)) {
                    if (++ackMessage.CheckedResponses < ackMessage.WaitResponses) return;
                    ackMessage.CheckedResponses = 0;
                    if (ackMessage.RetryCount >= ackMessage.MaxRetries) 
                        DoError(AntCommandErrorType.RetryCountExceeded, 
                            $"{response.MessageId} retry count exceeded without acknowledgement from sensor");
                    else 
                        SendCurrentMessage();
                    return;
                }
            }

            if (response.AntChannel != command.Channel)
                return;

            ExecuteNext();
        }


        /// <summary>
        /// The lock on _messages keeps concurrent responses from dequeuing twice; an empty queue
        /// means every message was answered, so the command succeeds.
        /// </summary>
        private void ExecuteNext()
        {
            lock (_messages)
            {
                if (_messages.Count == 0)
                {
                    DoSuccess();
                    return;
                }

                _currentMessage = _messages.Dequeue();

                SendCurrentMessage();
            }
        }

        /// <summary>
        /// A burst message goes through SendBurstMessage only when this is a channel command;
        /// otherwise nothing is sent for it.
        /// </summary>
        private void SendCurrentMessage() {
            ANTMessage message = _currentMessage.GetMessage();
            if (message is ANTBurstMessage burstMessage) {
                // Retries are handled at the ANT software level for burst messages.
                if (this is IChannelAntCommand &&
                    !_antHardwareConnector.SendBurstMessage(message as ANTBurstMessage))
                    DoError(AntCommandErrorType.FailedToSend,
                        $"Message with Id {message.Id} failed to send");
            } else if (!_antHardwareConnector.SendMessage(message))
                DoError(AntCommandErrorType.FailedToSend, $"{message.Id} failed to send");

            // RetryCount rises after every send, the first included, so it counts transmissions.
            // For a BurstAcknowledgeMessage, MaxRetries is 0, so the first full wait window ends
            // in RetryCountExceeded.
            if (_currentMessage is IAcknowledgeMessage ackMessage)
                 ackMessage.RetryCount++;
        }

        public string ErrorMessage { get; private set; }

        public AntCommandErrorType? ErrorType { get; private set; }

        /// <summary>
        /// The current message's type and data are appended to the text. Fresh subjects are swapped
        /// in before the old ones notify, so a synchronous subscriber that runs this command again
        /// uses the new subjects. OnNext fires before the completions.
        /// </summary>
        private void DoError(AntCommandErrorType errorType, string message) {
            if (_currentMessage?.GetMessage()?.Data is {} data)
                message += $" (current message: {_currentMessage.GetType().Name}, contents:{data.AsDebugString()})";
            ErrorMessage = message;
            ErrorType = errorType;
            _responseReceived?.Dispose();
            _responseReceived = null;
            var successSubjectCopy = _successSubject;
            _successSubject = new Subject<ANTCommand>();
            var errorSubjectCopy = _errorSubject;
            _errorSubject = new Subject<ANTCommand>();
            _isStopped = true;
            errorSubjectCopy.OnNext(this);
            errorSubjectCopy.OnCompleted();
            successSubjectCopy.OnCompleted();
        }

        /// <summary>
        /// This mirrors DoError without error details; Success gets OnNext and then both old
        /// subjects complete.
        /// </summary>
        private void DoSuccess() {
            _responseReceived?.Dispose();
            _responseReceived = null;
            var successSubjectCopy = _successSubject;
            _successSubject = new Subject<ANTCommand>();
            var errorSubjectCopy = _errorSubject;
            _errorSubject = new Subject<ANTCommand>();
            _isStopped = true;
            successSubjectCopy.OnNext(this);
            successSubjectCopy.OnCompleted();
            errorSubjectCopy.OnCompleted();
        }

        /// <summary>
        /// Used in the queue's log lines; a channel command on channel 2 prints as
        /// TypeName(channel:2).
        /// </summary>
        public override string ToString() {
            if (this is IChannelAntCommand channelCommand) 
                return $"{GetType().Name}(channel:{channelCommand.Channel})";
            
            return GetType().Name;
        }
    }
}
