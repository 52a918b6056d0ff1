/*
 * A characteristic that exposes its write requests as an observable stream.
 */
using System;

namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public interface IControlPoint : ICharacteristic
    {
        IObservable<WriteToCharacteristicRequest> WriteToCharacteristic { get; }
    }
}
