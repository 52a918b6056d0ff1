/*
 * Controls automatic device connection: pause it, resume it, and retry connections.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IDeviceAutoconnector
    {
        void Sleep();
        void Wake();
        void RetryAutoconnections();
    }
}
