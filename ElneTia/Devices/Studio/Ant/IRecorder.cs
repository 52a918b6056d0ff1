using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Ant
{
    public interface IRecorder: IDeviceFileRecorder, ILogFileManager
    {
        /// <summary>
        /// Rx and Tx record a message id with its content.
        /// </summary>
        void Rx(byte id, byte[] content);
        void Tx(byte id, byte[] content);

        /// <summary>
        /// Triggers the recording of a broadcast transfer.
        /// </summary>
        /// <param name="channel">The ANT channel number.</param>
        /// <param name="content">Content to record.</param>
        void TxBroadcast(byte channel, byte[] content);

        /// <summary>
        /// Triggers the recording of a burst transfer.
        /// </summary>
        /// <param name="channel">The ANT channel number.</param>
        /// <param name="content">Content to record.</param>
        void TxBurst(byte channel, byte[] content);
    }
}
