using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    /// <summary>
    /// Represents a device that outputs power
    /// </summary>
    public interface IPowerDevice : IDevice
    {
        /// <summary>
        /// Power is nullable in each update, and each update also carries the device that produced
        /// it.
        /// </summary>
        IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated { get; }
        string SourceString { get; }
    }
}
