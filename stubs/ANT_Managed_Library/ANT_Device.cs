// Stand-in for Dynastream's ANT_Managed_Library (the ANT USB stick's driver, not served here).
// It presents one stick with 8 channels that hears no radio traffic: each message written to it is
// answered the way the ANT protocol's channel response does, [channel, message id, RESPONSE_NO_ERROR].
using System;
using System.Threading.Tasks;

namespace ANT_Managed_Library
{
    public static class ANT_Common
    {
        /// <summary>
        /// Always reports one stick, whereas the real library counts the ANT USB sticks that are
        /// actually attached.
        /// </summary>
        public static uint getNumDetectedUSBDevices() => 1;
    }

    public class ANT_Exception : Exception
    {
        public ANT_Exception(string message) : base(message) { }
    }

    public class ANT_Response
    {
        public byte responseID;
        public byte[] messageContents;

        public ANT_Response(byte responseID, byte[] messageContents)
        {
            this.responseID = responseID;
            this.messageContents = messageContents;
        }
    }

    public delegate void dDeviceResponseHandler(ANT_Response response);
    public delegate void dChannelResponseHandler(ANT_Response response);

    public class ANT_Device : IDisposable
    {
        public enum serialErrorCode { DeviceConnectionLost }
        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        public event dDeviceResponseHandler deviceResponse;
        public event dSerialErrorHandler serialError;

        private readonly ANT_Channel[] _channels = new ANT_Channel[8];
        private Task _responses = Task.CompletedTask;
        private bool _disposed;

        public ANT_Device()
        {
            for (byte i = 0; i < _channels.Length; i++)
                _channels[i] = new ANT_Channel(this, i);
        }

        public byte getNumChannels() => (byte)_channels.Length;

        public ANT_Channel getChannel(int num) => _channels[num];

        public void configureAdvancedBurstSplitting(bool splitBursts) { }

        public void ResetUSB() { }

        /// <summary>
        /// Does nothing here; the real ResetSystem sends the ANT reset message to the stick.
        /// </summary>
        public void ResetSystem() { }

        /// <summary>
        /// Answers with the channel response RESPONSE_NO_ERROR, on the channel named in the first data
        /// byte; like the stick's receive thread, answers arrive later, in order, on another thread.
        /// </summary>
        public bool writeRawMessageToDevice(byte msgID, byte[] msgData)
        {
            if (_disposed) return false;
            var channel = msgData.Length > 0 ? msgData[0] : (byte)0;
            var response = new ANT_Response((byte)AntReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40,
                new[] { channel, msgID, (byte)AntReferenceLibrary.ANTEventID.RESPONSE_NO_ERROR_0x00 });
            lock (_channels)
            {
                _responses = _responses.ContinueWith(_ =>
                {
                    if (channel < _channels.Length) _channels[channel].Respond(response);
                    else deviceResponse?.Invoke(response);
                });
            }
            return true;
        }

        /// <summary>
        /// Only marks the device so that later writes return false; the real Dispose also shuts
        /// down the USB connection.
        /// </summary>
        public void Dispose() => _disposed = true;
    }

    public class ANT_Channel : IDisposable
    {
        private readonly ANT_Device _device;
        private readonly byte _number;

        public event dChannelResponseHandler channelResponse;

        internal ANT_Channel(ANT_Device device, byte number)
        {
            _device = device;
            _number = number;
        }

        internal void Respond(ANT_Response response) => channelResponse?.Invoke(response);

        /// <summary>
        /// Here waitTime is ignored and Pass means only that the message was queued, while the real
        /// call waits for the burst to finish.
        /// </summary>
        public ANT_ReferenceLibrary.MessagingReturnCode sendBurstTransfer(byte[] data, uint waitTime = 0) =>
            _device.writeRawMessageToDevice((byte)AntReferenceLibrary.ANTMessageID.BURST_DATA_0x50, Prepend(data))
                ? ANT_ReferenceLibrary.MessagingReturnCode.Pass : ANT_ReferenceLibrary.MessagingReturnCode.Fail;

        /// <summary>
        /// The device number, device type and transmission type are dropped here; only the channel
        /// number and data are sent, whereas the real extended message carries that channel ID.
        /// </summary>
        public bool sendExtBroadcastData(ushort deviceNumber, byte deviceType, byte transmissionType, byte[] data) =>
            _device.writeRawMessageToDevice((byte)AntReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D, Prepend(data));

        private byte[] Prepend(byte[] data)
        {
            var message = new byte[data.Length + 1];
            message[0] = _number;
            data.CopyTo(message, 1);
            return message;
        }

        public void Dispose() { }
    }

    public static class ANT_ReferenceLibrary
    {
        public enum MessagingReturnCode { Fail = 0, Pass = 1 }
    }
}
