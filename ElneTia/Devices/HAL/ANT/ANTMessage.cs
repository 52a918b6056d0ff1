#region

using System;
using System.Linq;
using ElneTia.Devices.Platform.ANT;
using ReactiveUI;

#endregion

namespace ElneTia.Devices.HAL.ANT
{
    /// <summary>
    /// Used to send packets of data over an ANT network
    /// </summary>
    public class ANTMessage
    {
        /// <summary>
        /// Message Id of the packet to be sent
        /// Look inside ANTEnumerations.cs for a full list of predefined ANT Message Types or create your own for a custom solution
        /// </summary>
        public byte Id { get; set; }

        /// <summary>
        /// How many data bytes are being sent
        /// </summary>
        public byte Size { get; set; }

        /// <summary>
        /// Actual data being sent, excluding the headers and any calculated bytes
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Amount of times a device attempts to send this message on a ANT network. Default is 1.
        /// </summary>
        public int BleOverAntMaxSendAttempts { get; set; } = 1;

        /// <summary>
        /// Equality ignores BleOverAntMaxSendAttempts, and Data must not be null on either side.
        /// </summary>
        public override bool Equals(object obj)
        {
            ANTMessage objAsPart = obj as ANTMessage;
            if (objAsPart == null)
                return false;
            else
                return Id == objAsPart.Id && Size == objAsPart.Size && Data.SequenceEqual(objAsPart.Data);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields as Equals, so equal messages give equal hashes; Data must not
            // be null here either.
            return string.Concat(Id, Size.ToString(), BitConverter.ToString(Data)).GetHashCode();
        }
    }

    /// <summary>
    /// Broadcast messages utilize the currently open channel on the network, it is the responsibility of the sender to manage the open channel
    /// with the <see cref="ANTAvailabiltyService"/>
    /// </summary>
    public class ANTBurstMessage : ANTMessage
    {
        public int Channel { get; set; }
    }

    /// <summary>
    /// Extended messages contain specific information regarding the device being communicated with
    /// </summary>
    public class ANTExtBroadcastMessage : ANTBurstMessage
    {
        public AntChannelId ChannelId { get; set; }
    }
}
