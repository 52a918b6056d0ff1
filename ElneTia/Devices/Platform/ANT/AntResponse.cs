/*
 * Wraps raw ANT messages in typed response objects. Create picks a subclass from the message id,
 * and the base constructor keeps the id, the channel, the time and the data array. The data and
 * extended subclasses delegate to helpers that copy an 8-byte payload and a 4-byte channel id from
 * fixed offsets. The "Ext" layout reads the payload at 1 and the id at 10, while the "Legacy"
 * layout reads the id at 1 and the payload at 5. Arrays that are too short give an empty payload
 * or a default AntChannelId instead of throwing.
 */
using System;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT
{
    public abstract class AntResponse
    {
        public byte AntChannel { get; private set; }
        DateTime TimeReceived { get; set; }
        ANTMessage Message { get; set; }
        public byte[] MessageContents { get; private set; }
        public byte ResponseId { get; private set; }

        /// <summary>
        /// The channel arrives as a separate argument; AntConnector passes the first data byte.
        /// </summary>
        public static AntResponse Create(
            byte antChannel,
            DateTime timeReceived,
            ANTMessage antMessage
        )
        {
            // Any id not listed below becomes a BasicAntResponse, which exposes only the base
            // members.
            switch ((AntReferenceLibrary.ANTMessageID)antMessage.Id)
            {
                case AntReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                    return new ChannelAntResponse(antChannel, timeReceived, antMessage);

                case AntReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
                    return new BurstExtAntResponse(antChannel, timeReceived, antMessage);

                case AntReferenceLibrary.ANTMessageID.EXT_BURST_DATA_0x5F:
                    return new BurstLegacyExtAntResponse(antChannel, timeReceived, antMessage);

                case AntReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D:
                case AntReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E:
                    return new DataLegacyExtAntResponse(antChannel, timeReceived, antMessage);

                case AntReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                case AntReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                    return new DataExtAntResponse(antChannel, timeReceived, antMessage);

                default:
                    return new BasicAntResponse(antChannel, timeReceived, antMessage);
            }
        }

        protected AntResponse(byte antChannel, DateTime timeReceived, ANTMessage antMessage)
        {
            ResponseId = antMessage.Id;
            AntChannel = antChannel;
            TimeReceived = timeReceived;
            Message = antMessage;
            MessageContents = antMessage.Data;
        }

        /// <summary>
        /// This reads the second data byte, unlike ResponseId, which holds the message id itself.
        /// It has no length check, so a data array shorter than two bytes throws.
        /// </summary>
        public AntReferenceLibrary.ANTMessageID MessageId => (AntReferenceLibrary.ANTMessageID)MessageContents[1];
    }

    internal class DataExtAntHelper : IDataAntResponse
    {
        private readonly ANTMessage _message;
        public byte[] DataPayload
        {
            get
            {
                // At least 9 bytes are needed: a leading byte and eight payload bytes. For a
                // 9-byte array [c, d0..d7] the result is d0..d7, and anything after index 8 is
                // ignored.
                if (_message.Data.Length < 9)
                {
                    return new byte[0];
                }

                // A new array is returned on every read, so callers may change it without touching
                // the message.
                var dataArray = new byte[8];
                Array.Copy(_message.Data, 1, dataArray, 0, 8);
                return dataArray;
            }
        }

        internal DataExtAntHelper(ANTMessage message)
        {
            _message = message;
        }
    }
    internal class DataLegacyExtAntHelper : IDataAntResponse
    {
        private readonly ANTMessage _message;
        public byte[] DataPayload
        {
            get
            {
                // Needs 13 bytes: the payload sits at indices 5 to 12, after the four id bytes at
                // 1 to 4 that LegacyExtendedAntHelper reads.
                if (_message.Data.Length < 13)
                {
                    return new byte[0];
                }

                var dataArray = new byte[8];
                Array.Copy(_message.Data, 5, dataArray, 0, 8);
                return dataArray;
            }
        }

        internal DataLegacyExtAntHelper(ANTMessage message)
        {
            _message = message;
        }
    }

    internal class ExtendedAntHelper : IExtendedAntResponse
    {
        private readonly ANTMessage _message;
        public AntChannelId AntChannelId
        {
            get
            {
                // The four channel-id bytes sit at indices 10 to 13, after the leading byte and
                // the eight payload bytes read by DataExtAntHelper, so 14 bytes are needed.
                if (_message.Data.Length < 14)
                    return new AntChannelId();

                var tempId = new byte[4];
                Array.Copy(_message.Data, 10, tempId, 0, 4);
                return new AntChannelId(tempId);
            }
        }
        internal ExtendedAntHelper(ANTMessage message)
        {
            _message = message;
        }
    }
    internal class LegacyExtendedAntHelper : IExtendedAntResponse
    {
        private readonly ANTMessage _message;
        public AntChannelId AntChannelId
        {
            get
            {
                // The id bytes sit at indices 1 to 4, so 5 bytes are enough. Shorter data gives a
                // default AntChannelId.
                if (_message.Data.Length < 5)
                    return new AntChannelId();

                var tempId = new byte[4];
                Array.Copy(_message.Data, 1, tempId, 0, 4);
                return new AntChannelId(tempId);
            }
        }
        internal LegacyExtendedAntHelper(ANTMessage message)
        {
            _message = message;
        }
    }
    public class BasicAntResponse : AntResponse
    {
        internal BasicAntResponse(byte antChannel, DateTime timeReceived, ANTMessage antMessage)
            : base(antChannel, timeReceived, antMessage)
        { }
    }

    public class BurstExtAntResponse : AntResponse, IDataAntResponse, IExtendedAntResponse
    {
        private readonly DataExtAntHelper _dataAntHelper;
        private readonly ExtendedAntHelper _extendedAntHelper;
        internal BurstExtAntResponse(
            byte antChannel,
            DateTime timeReceived,
            ANTMessage antMessage
        ) : base(antChannel, timeReceived, antMessage)
        {
            _dataAntHelper = new DataExtAntHelper(antMessage);
            _extendedAntHelper = new ExtendedAntHelper(antMessage);
        }

        /// <summary>
        /// Shifting a byte right by 5 keeps its top three bits, giving 0 to 7; for example, 0xA0
        /// &gt;&gt; 5 = 5. The low five bits are ignored here.
        /// </summary>
        public byte BurstSequenceNumber => (byte) (MessageContents[0] >> 5);
        public byte[] DataPayload => _dataAntHelper.DataPayload;
        public AntChannelId AntChannelId => _extendedAntHelper.AntChannelId;
    }

    public class BurstLegacyExtAntResponse : AntResponse, IDataAntResponse, IExtendedAntResponse
    {
        private readonly DataLegacyExtAntHelper _dataAntHelper;
        private readonly LegacyExtendedAntHelper _extendedAntHelper;
        internal BurstLegacyExtAntResponse(
            byte antChannel,
            DateTime timeReceived,
            ANTMessage antMessage
        ) : base(antChannel, timeReceived, antMessage)
        {
            _dataAntHelper = new DataLegacyExtAntHelper(antMessage);
            _extendedAntHelper = new LegacyExtendedAntHelper(antMessage);
        }

        /// <summary>
        /// Same sequence-number rule as the other burst type; only the payload and channel-id
        /// offsets differ.
        /// </summary>
        public byte BurstSequenceNumber => (byte) (MessageContents[0] >> 5);
        public byte[] DataPayload => _dataAntHelper.DataPayload;
        public AntChannelId AntChannelId => _extendedAntHelper.AntChannelId;
    }

    public class DataExtAntResponse : AntResponse, IDataAntResponse, IExtendedAntResponse
    {
        private readonly DataExtAntHelper _dataAntHelper;
        private readonly ExtendedAntHelper _extendedAntHelper;

        internal DataExtAntResponse(
            byte antChannel,
            DateTime timeReceived,
            ANTMessage antMessage
        ) : base(antChannel, timeReceived, antMessage)
        {
            _dataAntHelper = new DataExtAntHelper(antMessage);
            _extendedAntHelper = new ExtendedAntHelper(antMessage);
        }

        public byte[] DataPayload => _dataAntHelper.DataPayload;
        public AntChannelId AntChannelId => _extendedAntHelper.AntChannelId;
    }

    public class DataLegacyExtAntResponse : AntResponse, IDataAntResponse, IExtendedAntResponse
    {
        private readonly DataLegacyExtAntHelper _dataAntHelper;
        private readonly LegacyExtendedAntHelper _extendedAntHelper;

        internal DataLegacyExtAntResponse(
            byte antChannel,
            DateTime timeReceived,
            ANTMessage antMessage
        ) : base(antChannel, timeReceived, antMessage)
        {
            _dataAntHelper = new DataLegacyExtAntHelper(antMessage);
            _extendedAntHelper = new LegacyExtendedAntHelper(antMessage);
        }

        public byte[] DataPayload => _dataAntHelper.DataPayload;
        public AntChannelId AntChannelId => _extendedAntHelper.AntChannelId;
    }

    public class ChannelAntResponse : AntResponse
    {
        internal ChannelAntResponse(
            byte antChannel,
            DateTime timeReceived,
            ANTMessage antMessage
        ) : base(antChannel, timeReceived, antMessage)
        {}

        /// <summary>
        /// Reads the third data byte without a length check, so data shorter than three bytes
        /// throws.
        /// </summary>
        public AntReferenceLibrary.ANTEventID ChannelEventCode =>
            (AntReferenceLibrary.ANTEventID)MessageContents[2];
    }
}
