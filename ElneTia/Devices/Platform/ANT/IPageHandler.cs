/*
 * CanHandle takes the response and page number; Handle receives the response, the payload and the
 * target device.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public interface IPageHandler
    {
        bool CanHandle(AntResponse antResponse, byte pageNumber);
        void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device);
    }
}
