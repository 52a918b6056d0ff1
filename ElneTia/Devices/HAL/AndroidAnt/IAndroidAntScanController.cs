/*
 * Lets callers pause and resume background scanning for Android ANT.
 */
namespace ElneTia.Devices.HAL.AndroidAnt
{
    public interface IAndroidAntScanController
    {
        void PauseBackgroundScan();
        void ResumeBackgroundScan();
    }
}
