/*
 * Base for control point handlers. Subclasses name their characteristic and service UUIDs and
 * decode incoming values in HandleAttributeReceived. They request writes through
 * WriteToControlPoint, which only publishes a WriteToCharacteristicRequest on
 * WriteToCharacteristic for a subscriber to carry out.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth
{
    public abstract class ControlPointDecoder : IControlPoint
    {
        private readonly ISubject<WriteToCharacteristicRequest> _writeToCharacteristic = new Subject<WriteToCharacteristicRequest>();

        public abstract byte[] Uuid { get; }
        public abstract byte[] ServiceUuid { get; }

        public abstract void HandleAttributeReceived(IAttribute attribute);

        public IObservable<WriteToCharacteristicRequest> WriteToCharacteristic => _writeToCharacteristic;
        public virtual bool IsOptional => false;

        public virtual void SetUnavailable()
        {
        }

        protected void WriteToControlPoint(byte[] data, ushort timeoutExtension = 0, int maxAttempts = 1)
        {
            // An Rx Subject is hot: a request made before anything subscribes is dropped, not
            // queued.
            _writeToCharacteristic.OnNext(new WriteToCharacteristicRequest {Data = data, TimeoutExtension = timeoutExtension, MaxAttempts = maxAttempts});
        }
    }
}
