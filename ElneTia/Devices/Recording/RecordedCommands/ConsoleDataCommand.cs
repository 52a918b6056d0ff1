/*
 * Recorded console data line with its time; replaying it does nothing to the player.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Recording.Interfaces;

namespace ElneTia.Devices.Recording.RecordedCommands
{
    public class ConsoleDataCommand : IRecordedCommand
    {
        public TimeSpan Time { get; set; }

        public void Execute(IPlayer player)
        {
        }

        public string ConsoleData { get; set; }
    }
}
