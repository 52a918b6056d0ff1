/*
 * A recorded entry for one raw Bluegiga message. Execute hands the bytes to the player's Bluegiga
 * connector, which emits them as if the dongle had sent them.
 */
using System;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.Bluegiga.RecordedCommands
{
    public struct ReceivedMessageCommand : IRecordedCommand
    {
        public TimeSpan Time { get; set; }

        public void Execute(IPlayer player)
        {
            player.BluegigaHardwareConnectorPlayer.DoReceivedMessage(Message);
        }

        public byte[] Message { get; set; }
    }
}
