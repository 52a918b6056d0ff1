/*
 * Turns heart-rate measurement notifications into integer heart-rate values. They are published on
 * a plain Subject, so only subscribers attached when a notification arrives receive it; no last
 * value is replayed.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Extensions;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class HeartRateMeasurement : INeedsNotifications
    {
        private enum FlagBits
        {
            HeartRateFormat = 0
        }

        private readonly ISubject<int?> _heartRateUpdatedSubject = new Subject<int?>();

        public byte[] Uuid { get; } = {0x37, 0x2A};
        public byte[] ServiceUuid => ServiceUuids.HeartRate;

        public IObservable<int?> HeartRateUpdated => _heartRateUpdatedSubject;

        public void HandleAttributeReceived(IAttribute attribute)
        {
            // Flag bit 0 sets the width. When it is set, the rate is a 16-bit value read by
            // Helper.ToUInt16 from offset 1. When it is clear, the rate is the single byte at
            // offset 1. No length check is made here.
            var heartRateIsInt = attribute.Value[0].IsBitSet((byte) FlagBits.HeartRateFormat);
            _heartRateUpdatedSubject.OnNext(heartRateIsInt ? Helper.ToUInt16(attribute.Value, 1) : attribute.Value[1]);
        }

        public bool IsOptional => false;

        public void SetUnavailable()
        {
        }
    }
}
