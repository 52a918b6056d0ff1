using System;
using ElneTia.Client.Services;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Access to the virtual power device the service is currently attempting to configure or a summary of the current
    /// device configuration.
    /// </summary>
    public interface IVirtualPowerDiscovery
    {
        /// <summary>
        /// A stream of the IVirtualPowerDevice that the is present in the VirtualPowerDiscovery. Will notify with null if the
        /// device is removed, and a new device if a new device is added. The Observable does not actually include the
        /// current value of the discovery, so the IVirtualPowerConnector must track the old value to properly unhook device
        /// notifications.
        /// </summary>
        IObservable<IVirtualPowerDevice> ConfiguredDevice { get; }

        /// <summary>
        /// A stream of the current virtual power trainer configuration.
        /// </summary>
        IObservable<TrainerHierarchy> ConfigurationSummary { get; }
    }
}
