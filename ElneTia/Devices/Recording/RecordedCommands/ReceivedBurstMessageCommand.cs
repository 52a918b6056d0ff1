/*
 * Recorded ANT burst message; replaying it passes the message to the player's ANT hardware
 * connector player as if it had just been received.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.RecordedCommands
{
    public class ReceivedBurstMessageCommand : IRecordedCommand
    {
        public TimeSpan Time { get; set; }

        public void Execute(IPlayer player)
        {
            player.ANTHardwareConnectorPlayer.DoReceivedMessage(this.Message);
        }

        public ANTBurstMessage Message { get; set; }
    }
}
