/*
 * A recorded entry for one CompuTrainer message. On replay, Execute passes the message to the
 * player's CompuTrainer connector, which emits it as a received message.
 */
using System;
using ElneTia.Devices.HAL.CompuTrainer;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.CompuTrainer.RecordedCommands
{
    public struct ReceivedMessageCommand : IRecordedCommand
    {
        public TimeSpan Time { get; set; }

        public void Execute(IPlayer player)
        {
            player.CompuTrainerConnectorPlayer.DoReceivedMessage(Message);
        }

        public CompuTrainerMessage Message { get; set; }
    }
}
