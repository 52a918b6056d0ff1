using System;
using ElneTia.Client;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Disposing releases the resources the sound player holds.
    /// </summary>
    public interface ISoundService : IDisposable
    {
        /// <summary>
        /// Plays the alert sound.
        /// </summary>
        /// <param name="sound">The sound.</param>
        void PlayAlertSound(Sound sound);

        /// <summary>
        /// Plays the system sound.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        void PlaySystemSound(string identifier);
    }
}
