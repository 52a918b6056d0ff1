/*
 * Maps GATT status to a result value and turns a Windows advertisement event into a
 * WindowsAdvertisementData record for the recorder, skipping advertisements that carry nothing.
 */
using System;
using System.Linq;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using ElneTia.Devices.Studio.Bluetooth;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public static class RecorderExtensions
    {
        /// <summary>
        /// Every status other than Success, including unreachable or protocol errors, maps to
        /// Failure.
        /// </summary>
        public static BluetoothActionResult ToResult(this GattCommunicationStatus s)
        {
            return s == GattCommunicationStatus.Success ? BluetoothActionResult.Success : BluetoothActionResult.Failure;
        }

        public static void Record(this IBluetoothRecorder recorder, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            try
            {
                // An advertisement with no name, data sections, manufacturer data or service UUIDs
                // is not recorded.
                if (string.IsNullOrEmpty(args.Advertisement.LocalName) &&
                    0 == args.Advertisement.DataSections.Count &&
                    0 == args.Advertisement.ManufacturerData.Count &&
                    0 == args.Advertisement.ServiceUuids.Count)
                {
                    return;
                }

                // Each data section is stored as its type byte followed by its payload. Each
                // manufacturer entry is stored as the company id bytes in BitConverter order,
                // followed by its payload, so 0x0102 gives 02 01 on a little-endian machine. The
                // address is kept as its decimal number string.
                var advertisementRecord = new WindowsAdvertisementData()
                {
                    Name = args.Advertisement.LocalName,
                    Rssi = args.RawSignalStrengthInDBm,
                    BleId = args.BluetoothAddress.ToString(),
                    Services =  args.Advertisement.DataSections.GetServices().ToArray(),
                    BleTimestamp = args.Timestamp,
                    AdvertisementType = (int) args.AdvertisementType,
                    DataSections = args.Advertisement
                        .DataSections.Select(d => new[] {d.DataType}.Concat(d.Data.ReadBytesFromBuffer()).ToArray())
                        .ToArray(),
                    ManufacturerData = args.Advertisement
                        .ManufacturerData.Select(d =>
                        {
                            return BitConverter.GetBytes(d.CompanyId).Concat(d.Data.ReadBytesFromBuffer()).ToArray();
                        }).ToArray()
                };

                // Any exception while building or recording is discarded by the empty catch, so
                // recording never interrupts advertisement handling.
                recorder.Record(advertisementRecord);
            }
            catch{}
        }
    }
}
