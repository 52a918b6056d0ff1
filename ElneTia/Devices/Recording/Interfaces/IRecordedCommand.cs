/*
 * A recorded command carrying a settable time, executed against an IPlayer.
 */
using System;

namespace ElneTia.Devices.Recording.Interfaces
{
    public interface IRecordedCommand
    {
        TimeSpan Time { get; set; }
        void Execute(IPlayer player);
    }
}
