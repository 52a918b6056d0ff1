/*
 * ANT response that carries its raw data payload as bytes.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public interface IDataAntResponse
    {
        byte[] DataPayload { get; }
    }
}
