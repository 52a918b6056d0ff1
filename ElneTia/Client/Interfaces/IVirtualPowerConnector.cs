using System;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Links the virtual power device to the rest of the app.
    /// </summary>
    public interface IVirtualPowerConnector
    {
        /// <summary>
        /// This probably belongs somewhere else - it is the UI responding to a direct interaction with the user
        /// </summary>
        void StartVirtualPowerDeviceDiscovery();

        /// <summary>
        /// True when another device advertising ANT+ Bicycle Power is connected
        /// </summary>
        IObservable<bool> IsACompetingPowerDeviceConnected { get; }
    }
}
