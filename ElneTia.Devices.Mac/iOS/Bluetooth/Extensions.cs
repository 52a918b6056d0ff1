/*
 * Turns CoreBluetooth callbacks and outgoing requests into recorded Bluetooth events and passes
 * them to an IBluetoothRecorder. Callback results are tagged as Reception, and requests the app
 * sends are tagged as Transmission. UUIDs are stored as raw byte arrays. Where an NSError is
 * given, a null error maps to Success and a non-null error maps to Failure, with its text kept.
 * Every method wraps its work in a catch-all, so a failure while building or recording an event is
 * discarded and never reaches the Bluetooth code that called it.
 */
using System;
using System.Linq;
using System.Text;
using CoreBluetooth;
using ElneTia.Devices.iOS.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Studio.Bluetooth;
using Foundation;
using Newtonsoft.Json;

namespace ElneTia.Devices.iOS.Bluetooth
{
    public static class Extensions
    {
        /// <summary>
        /// Records one advertisement seen during scanning, using the name and service UUIDs that
        /// the caller has already extracted.
        /// </summary>
        public static void Record(this IBluetoothRecorder recorder, CBDiscoveredPeripheralEventArgs args, string name, CBUUID[] services)
        {
            try
            {
                var macData = new MacAdvertisementData
                {
                    Name = name,
                    Rssi = args.RSSI.SByteValue,
                    BleId = args.Peripheral.GetDeviceId(),
                    Services = services.Select(u => u.Data.ToArray()).ToArray(),
                    AdvertisementDataJson = JsonConvert.SerializeObject(args.AdvertisementData),
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Records the result of a service discovery. A null service array leaves Services null
        /// because of the ?. operator.
        /// </summary>
        public static void Record(this IBluetoothRecorder recorder, CBService[] services, string deviceId, NSError nsError)
        {
            try
            {
                var macData = new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Reception,
                    BluetoothActionType = SharedBluetoothActionType.GetServicesResult,
                    DeviceId = deviceId,
                    Services = services?.Select(s => s.UUID.Data.ToArray()).ToArray(),
                    BluetoothActionResult = nsError == null ? BluetoothActionResult.Success : BluetoothActionResult.Failure,
                    Error = nsError != null ? nsError.ToString() : null
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Records an outgoing service-discovery request. The service UUID bytes are stored exactly
        /// as the caller passed them.
        /// </summary>
        public static void RecordGetServices(this IBluetoothRecorder recorder, byte[][] services, string deviceId)
        {
            try
            {
                var macData = new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Transmission,
                    BluetoothActionType = SharedBluetoothActionType.GetServices,
                    DeviceId = deviceId,
                    Services = services
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Records an outgoing RSSI read, which carries only the device id.
        /// </summary>
        public static void RecordGetRssi(this IBluetoothRecorder recorder, string deviceId)
        {
            try
            {
                var macData = new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Transmission,
                    BluetoothActionType = SharedBluetoothActionType.GetRssi,
                    DeviceId = deviceId,
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Records the result of a characteristic discovery. A null service or characteristic list
        /// results in null fields rather than an exception.
        /// </summary>
        public static void Record(this IBluetoothRecorder recorder, CBService service, CBCharacteristic[] characteristics, string deviceId, NSError nsError)
        {
            try
            {
                var macData = new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Reception,
                    BluetoothActionType = SharedBluetoothActionType.GetCharacteristicsResult,
                    DeviceId = deviceId,
                    Characteristics = characteristics?.Select(c => c.UUID.Data.ToArray()).ToArray(),
                    BluetoothActionResult = nsError == null ? BluetoothActionResult.Success : BluetoothActionResult.Failure,
                    ServiceUuid = service?.UUID?.Data?.ToArray(),
                    Error = nsError != null ? nsError.ToString() : null
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Records an outgoing request to enable notify or indicate on the given characteristics of
        /// a service.
        /// </summary>
        public static void Record(this IBluetoothRecorder recorder, CBService service, ICharacteristic[] characteristics, string deviceId)
        {
            try
            {
                var macData = new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Transmission,
                    BluetoothActionType = SharedBluetoothActionType.SetNotifyOrIndicate,
                    DeviceId = deviceId,
                    Characteristics = characteristics.Select(c => c.Uuid).ToArray(),
                    ServiceUuid = service?.UUID?.Data?.ToArray()
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Records the result of an RSSI read. The value is widened to short and stored as two
        /// bytes in machine order: for example, -60 is 0xFFC4, which gives bytes C4 FF on a
        /// little-endian machine. A null rssi leaves Content null.
        /// </summary>
        public static void Record(this IBluetoothRecorder recorder, sbyte? rssi, string deviceId, NSError nsError)
        {
            try
            {
                var macData = new MacBluetoothRecordedEvent
                {
                    ActionType = ActionType.Reception,
                    BluetoothActionType = SharedBluetoothActionType.RssiResult,
                    DeviceId = deviceId,
                    BluetoothActionResult = nsError == null ? BluetoothActionResult.Success : BluetoothActionResult.Failure,
                    Error = nsError != null ? nsError.ToString() : null,
                    Content = rssi.HasValue ? BitConverter.GetBytes((short)rssi.Value) : null
                };
                recorder.Record(macData);
            }
            catch (Exception ex) { }
        }
    }
}
