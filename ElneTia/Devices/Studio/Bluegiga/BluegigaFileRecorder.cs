/*
 * Bluegiga recorder writing each packet as one tab-separated line of timestamp, action type and
 * raw bytes, into files prefixed bluegiga in the ble container.
 */
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluegiga
{
    public class BluegigaFileRecorder : AbstractDeviceStudioFileRecorder, IBluegigaRecorder
    {
        public BluegigaFileRecorder(IFileStore fileStore, IFileLogger logger, IRecordingNotifier notifier) : base(fileStore, logger, notifier)
        {
        }

        protected override string Container { get; } = "ble";

        protected override string LogType { get; } = "ble/bluegiga";

        protected override NetworkType NetworkType { get; } = NetworkType.Bluegiga;

        protected override string Prefix { get; } = "bluegiga";

        private void Append(ActionType actionType, byte[] content)
        {
            try
            {
                // Unlike the ANT recorder, no key byte is prepended; the content is logged as
                // given.
                Append(Format(Timestamp()) + "\t" + Format((byte)actionType) + "\t" + Format(content));
            }
            catch
            {
            }
        }

        public void Rx(byte[] content)
        {
            // Null packets are skipped before any formatting, so they leave no line.
            if (content == null)
                return;
            Append(ActionType.Reception, content);
        }

        public void Tx(byte[] content)
        {
            if (content == null)
                return;
            Append(ActionType.Transmission, content);
        }
    }
}
