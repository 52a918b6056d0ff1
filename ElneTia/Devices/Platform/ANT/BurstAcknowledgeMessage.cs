using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT
{
    /// <summary>
    /// Burst acknowledgement: not resent here, and it waits longer for responses because each
    /// packet produces its own responses.
    /// </summary>
    public abstract class BurstAcknowledgeMessage : AcknowledgeMessage {
        protected abstract byte PacketCount { get; }

        protected BurstAcknowledgeMessage(byte channel) : base(channel) { }

        public override int MaxRetries { get; } = 0; // Retries are handled at the ANT software level for burst messages.

        /// <summary>
        /// For example, 3 packets give 2*3+4 = 10 non-matching responses before the command fails.
        /// </summary>
        public override int WaitResponses => 2 * PacketCount + 4;
    }
}
