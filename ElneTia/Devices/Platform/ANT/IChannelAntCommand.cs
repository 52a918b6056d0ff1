/*
 * ANT command bound to a single channel, given as a byte.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public interface IChannelAntCommand
    {
        byte Channel { get; }
    }
}
