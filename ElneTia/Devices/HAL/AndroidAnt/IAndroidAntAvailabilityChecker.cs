/*
 * Read-only flags report whether ANT is available on Android and which parts are present: built-in
 * or USB support, hardware, and the installed USB service, radio service and plugins; three
 * methods request installing each of those.
 */
namespace ElneTia.Devices.HAL.AndroidAnt
{
    public interface IAndroidAntAvailabilityChecker
    {
        bool IsAvailable { get; }
        bool HasBuiltInSupport { get; }
        bool HasUsbSupport { get; }
        bool HasHardwareAvaliable { get; }
        bool HasAntUsbServiceInstalled { get; }
        bool HasAntRadioServiceInstalled { get; }
        bool HasAntPlusPluginsInstalled { get; }
        bool NotSupported { get; }
        bool NeedsAntSoftwareInstalled { get; }

        void InstallAntUsbService();
        void InstallAntRadioService();
        void InstallAntPlusPlugins();
    }
}
