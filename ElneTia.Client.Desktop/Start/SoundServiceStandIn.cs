using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the sound player of the Windows shell, which can't be had here: a sound asked
    /// for is written to the log instead of played.
    /// </summary>
    public class SoundServiceStandIn : ISoundService
    {
        public void PlayAlertSound(Sound sound)
        {
            TrackingLastFileLogger.Log($"Alert sound {sound}", nameof(SoundServiceStandIn), false);
        }

        public void PlaySystemSound(string identifier)
        {
            TrackingLastFileLogger.Log($"System sound {identifier}", nameof(SoundServiceStandIn), false);
        }

        public void Dispose()
        {
        }
    }
}
