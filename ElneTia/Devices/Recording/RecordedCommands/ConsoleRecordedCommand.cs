/*
 * Recorded console command whose replay hands the stored FullCommand text to the player's console
 * player.
 */
using System;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.RecordedCommands
{
    public class ConsoleRecordedCommand : IRecordedCommand
    {
        public TimeSpan Time { get; set; }

        public void Execute(IPlayer player)
        {
            player.ConsolePlayer.DoExecute(this.FullCommand);
        }

        public string FullCommand { get; set; }
    }
}
