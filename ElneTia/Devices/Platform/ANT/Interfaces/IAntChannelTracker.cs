/*
 * Maps device IDs to ANT channel numbers and back; opening and closing take factories that build
 * the command for the chosen channel, and closing accepts an optional callback for when it
 * finishes.
 */
using System;

namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    public interface IAntChannelTracker
    {
        byte? GetChannelFor(string id);
        string GetIdForChannel(byte channel);
        bool GetOrOpenChannel(string id, Func<byte, IANTCommand> openChannelCommandFactory);
        void CloseChannel(string id, Func<byte, ANTCommand> closeChannelCommandFactory, Action onFinished = null);
        void ClearChannelAssignments();
    }
}
