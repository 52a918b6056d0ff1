/*
 * ANT recorder writing each received or transmitted message as one tab-separated line of
 * timestamp, action type and content, with the id or channel byte placed before the content.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Ant
{
    public class FileRecorder : AbstractDeviceStudioFileRecorder, IRecorder
    {

        public FileRecorder(IFileStore fileStore, IFileLogger logger, IRecordingNotifier notifier) : base(fileStore, logger, notifier)
        {
        }

        protected override string Container { get; } = "ant";

        protected override string LogType { get; } = "ant";

        /// <summary>
        /// No initializer, so this is NetworkType's default value.
        /// </summary>
        protected override NetworkType NetworkType { get; }

        protected override string Prefix { get; } = "ant";

        private void Append(ActionType type, byte key, byte[] content)
        {
            try
            {
                // For key 0x01 and content {0xAA, 0xBB} the last field is "01AABB"; a null content
                // throws here and the message is silently skipped.
                Append(Format(Timestamp()) + "\t" + Format((byte)type) + "\t" + Format(content.Prepend(key)));
            }
            catch
            {
            }
        }

        public void Rx(byte id, byte[] content)
        {
            Append(ActionType.Reception, id, content);
        }

        public void Tx(byte id, byte[] content)
        {
            Append(ActionType.Transmission, id, content);
        }

        public void TxBroadcast(byte channel, byte[] content)
        {
            Append(ActionType.BroadcastTransmission, channel, content);
        }

        public void TxBurst(byte channel, byte[] content)
        {
            Append(ActionType.BurstTransmission, channel, content);
        }
    }
}
