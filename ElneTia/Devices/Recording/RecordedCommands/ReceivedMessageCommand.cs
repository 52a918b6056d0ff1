/*
 * Recorded ANT message, declared as a struct unlike the burst command; replaying it feeds the
 * message to the player's ANT hardware connector player as received.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.RecordedCommands
{
    public struct ReceivedMessageCommand : IRecordedCommand
    {
        public TimeSpan Time { get; set; }

        public void Execute(IPlayer player)
        {
            player.ANTHardwareConnectorPlayer.DoReceivedMessage(this.Message);
        }

        public ANTMessage Message { get; set; }
    }
}
