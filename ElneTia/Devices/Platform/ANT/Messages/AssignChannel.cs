/*
 * Builds the three-byte ANT message with id 0x42, which assigns the channel held by the base class
 * to a channel type and a network number.
 */
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
	public class AssignChannel : ChannelCorrelatedMessage
	{
		private readonly AntReferenceLibrary.ChannelType _channelType;
		private readonly byte _network;
		public AssignChannel(byte channel, AntReferenceLibrary.ChannelType channelType, byte network) : base(channel)
		{
			_channelType = channelType;
			_network = network;
		}

		public override ANTMessage GetMessage()
		{
			var message = new ANTMessage();
			message.Id = 0x42;
			message.Size = 3;
			// The payload order is channel, type, network; the cast keeps only the low byte of the
			// channel type value.
			message.Data = new byte[3] { Channel, (byte)_channelType, _network };
			return message;
		}
	}
}
