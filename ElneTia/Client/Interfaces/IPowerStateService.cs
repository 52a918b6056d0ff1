using System.Threading;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Controls the power saving features of the device.
    /// </summary>
    public interface IPowerStateService
    {
        /// <summary>
        /// Token source shared by callers that need to stop pending power state work.
        /// </summary>
        CancellationTokenSource CancellationToken { get; }

        /// <summary>
        /// Keeps the device awake, for example while a ride is playing.
        /// </summary>
        void DisablePowerSavingFeatures();
        void EnablePowerSavingFeatures();
        /// <summary>
        /// Blocks power saving that has been queued but has not yet taken effect.
        /// </summary>
        void PreventQueuedPowerSaving();
        void AllowQueuedPowerSaving();
    }
}
