/*
 * Bluetooth event record serialized to JSON by the Bluetooth file recorder; it is stamped with UTC
 * ticks at construction and defaults to advertising data with a not-applicable result, and callers
 * fill whichever device, UUID, content and error fields apply.
 */
using System;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public class BluetoothRecordedEvent
    {
        public BluetoothRecordedEvent()
        {
            Timestamp = DateTime.UtcNow.Ticks;
            ActionType = ActionType.AdvertisingData;
        }

        public long Timestamp { get; }

        public ActionType ActionType { get; set; }

        public SharedBluetoothActionType BluetoothActionType { get; set; }

        public BluetoothActionResult BluetoothActionResult { get; set; } = BluetoothActionResult.NotApplicable;

        public string Error { get; set; }

        public string DeviceId { get; set; }

        public byte[] ServiceUuid { get; set; }

        public byte[] CharacteristicUuid { get; set; }

        public byte[] Content { get; set; }

        public byte[][] Services { get; set; }

        public byte[][] Characteristics { get; set; }
    }

    public class MacBluetoothRecordedEvent : BluetoothRecordedEvent
    {
    }
}
