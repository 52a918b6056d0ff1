/*
 * Holds retry state for a message that waits for a channel event. The message is acknowledged only
 * by an EVENT_0x01 for its own channel whose event code is the expected one. ANTCommand counts
 * every other response toward WaitResponses and resends up to MaxRetries.
 */
using System.Collections.Generic;
using System.Linq;
using AntReferenceLibrary;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;
using ElneTia.Extensions;

namespace ElneTia.Devices.Platform.ANT
{
    public abstract class AcknowledgeMessage : ChannelCorrelatedMessage, IAcknowledgeMessage {
        protected AcknowledgeMessage(byte channel) : base(channel) { }

        public int RetryCount { get; set; } = 0;

        public int CheckedResponses { get; set; } = 0;
            
        public virtual int WaitResponses => 4;

        public virtual int MaxRetries => 5;

        /// <summary>
        /// A code listed here is logged with its text instead of being reported as unexpected.
        /// </summary>
        private static Dictionary<ANTEventID, string> _knownFailureIDs = new Dictionary<ANTEventID, string> {
            {ANTEventID.EVENT_TX_6, "This message failed to transmit.  This might be a transient failure or could indicate the device is no longer reachable."}
        };

        public virtual bool CheckResponse(AntResponse response) {
            return CheckForExpectedEvent(response, ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05, _knownFailureIDs);
        }

        /// <summary>
        /// Byte 0 of the contents is the channel and byte 2 the event code. Every mismatch returns
        /// false; logging only explains it: known failures by their text, codes
        /// FailedToReceiveHandler handles not at all, and anything else as unexpected.
        /// </summary>
        protected bool CheckForExpectedEvent(AntResponse response, ANTEventID expectedEventId, Dictionary<ANTEventID, string> knownFailureIds = null) {
            if ((response.MessageId == ANTMessageID.EVENT_0x01) && (response.MessageContents[0] == Channel)) {
                var eventId = (ANTEventID) response.MessageContents[2];
                if (eventId == expectedEventId)
                    return true;
                if (knownFailureIds?.ContainsKey(eventId) == true) {
                    var expectedResponseFailure = knownFailureIds[eventId];
                    if (expectedResponseFailure != null) {
                        TrackingLastFileLogger.Log($"{expectedResponseFailure} (channel {Channel})", GetType().Name);
                    }
                }
                else if (!FailedToReceiveHandler.HandledEventIds.Contains(eventId)) {
                    TrackingLastFileLogger.Log($"Saw unexpected message code {eventId} on channel {Channel}.", GetType().Name);
                }
            }

            return false;
        }
    }
}
