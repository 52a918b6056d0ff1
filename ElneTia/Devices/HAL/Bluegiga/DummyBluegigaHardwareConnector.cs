/*
 * Stands in for a Bluegiga connector that never finds hardware: Initialize does nothing,
 * IsAvailable replays false to each subscriber, and every read of AvailableDongleConnection builds
 * a fresh subject that replays null.
 */
#region

using System;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;

#endregion

namespace ElneTia.Devices.HAL.Bluegiga
{
    /// <summary>
    /// Reports no Bluegiga dongle availability
    /// </summary>
    public class DummyBluegigaHardwareConnector : IBluegigaHardwareConnector
    {
        #region Implementation of IComponentController

        public void Initialize()
        {
        }
        public IObservable<bool> IsAvailable { get; } = new BehaviorSubject<bool>(false);
        public IObservable<IBluegigaDongleConnection> AvailableDongleConnection => new BehaviorSubject<IBluegigaDongleConnection>(null);

        #endregion
    }
}
