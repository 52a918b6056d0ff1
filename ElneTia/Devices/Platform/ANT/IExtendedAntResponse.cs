/*
 * ANT response that also identifies its sender by channel ID.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public interface IExtendedAntResponse
    {
        AntChannelId AntChannelId { get; }
    }
}
