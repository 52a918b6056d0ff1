/*
 * Collects BLE scan responses per device address and parses their advertising records until enough
 * is known to create a device. Each response updates an AdvertisingData entry keyed by the hex
 * form of the sender address, and that entry persists. Services and name therefore accumulate
 * across packets, while RSSI reflects the latest one. Once the entry reports enough information,
 * the constructor's callback is invoked, and its return value decides whether later packets try
 * again. All of this, including the callback, runs under one lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Events.GAP;
using Bluegiga.BLE.Responses.ATTClient;
using Newtonsoft.Json;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Devices;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Devices.Platform.Bluegiga
{
    [Preserve(AllMembers = true)]
    public class AdvertisingDataReader
    {
        private readonly Func<AdvertisingData, bool> _onReadyToCreateDevice;
        private readonly object _syncRoot = new object();

        private readonly Dictionary<string, AdvertisingData> _advertisingData =
            new Dictionary<string, AdvertisingData>();

        public AdvertisingDataReader(Func<AdvertisingData, bool> onReadyToCreateDevice)
        {
            _onReadyToCreateDevice = onReadyToCreateDevice;
        }

        public void HandleScanResponse(ScanResponseEventArgs e)
        {
            lock (_syncRoot)
            {
                var lookup = Helper.ByteArrayToHexString(e.sender);
                if (!_advertisingData.ContainsKey(lookup))
                {
                    _advertisingData.Add(lookup, new AdvertisingData(lookup, e.sender, e.address_type));
                }

                var data = _advertisingData[lookup];
                data.Rssi = e.rssi;

                // Advertising data is a run of records, each a length byte followed by that many
                // bytes: one type byte, then its payload. For example, data {0x03, 0x03, 0xaa,
                // 0xbb} is one record of length 3, type 0x03, payload {0xaa, 0xbb}.
                var advertisedData = new byte[0];
                int advertisedDataLength = 0, advertiseOffset = 0;

                for (var idx = 0; idx < e.data.Length; ++idx)
                {
                    if (advertisedDataLength == 0)
                    {
                        // Read (length of record + 1 for the byte for advertise type)
                        advertisedDataLength = e.data[idx];
                        // A zero length leaves advertisedDataLength at 0, so the next byte is read
                        // as a new length. A record cut short by the end of data is never
                        // dispatched.
                        advertisedData = new byte[e.data[idx]];

                        // Offset for how many bytes we have read on the advertised data
                        advertiseOffset = idx + 1;

                        continue;
                    }

					// Keep reading bytes until we have the length
                    advertisedData[idx - advertiseOffset] = e.data[idx];
                    advertisedDataLength--;
                    if (advertisedDataLength != 0)
                    {
                        continue;
                    }

                    // Reached only once a record is complete. Index 0 holds its type because the
                    // length byte counted it, and unknown types are ignored.
                    switch (advertisedData[0])
                    {
                        case 0x02: // 0x2 => Incomplete List of 16-bit Service Class UUIDs
                        case 0x03: // 0x3 => Complete List of 16-bit Service Class UUIDs
                            for (var idy = 0; idy < (advertisedData.Length - 1) / 2; ++idy)
                            {
                                // BLE sends each UUID little-endian, so it is reversed: in the
                                // example above {0xaa, 0xbb} is stored as {0xbb, 0xaa}. Trailing
                                // bytes short of a whole UUID are dropped by the integer division.
                                var sb = advertisedData.Skip(idy * 2 + 1).Take(2);
                                data.AddService(sb.Reverse().ToArray());
                            }

                            break;

                        case 0x04: // 0x4 => Incomplete List of 32-bit Service Class UUIDs
                        case 0x05: // 0x5 => Complete List of 32-bit Service Class UUIDs
                            for (var idy = 0; idy < (advertisedData.Length - 1) / 4; ++idy)
                            {
                                var sb = advertisedData.Skip(idy * 4 + 1).Take(4);
                                data.AddService(sb.Reverse().ToArray());
                            }

                            break;

                        case 0x06: // 0x6 => Incomplete List Service Class UUIDs
                        case 0x07: // 0x7 => Complete List Service Class UUIDs
                            for (var idy = 0; idy < (advertisedData.Length - 1) / 16; ++idy)
                            {
                                var sb = advertisedData.Skip(idy * 16 + 1).Take(16);
                                data.AddService(sb.Reverse().ToArray());
                            }

                            break;

                        case 0x08: // 0x8 => Short Local Name
                        case 0x09: // 0x9 => Complete Local Name
                            // Whichever name record comes last overwrites the earlier one.
                            data.Name = Encoding.UTF8.GetString(advertisedData, 1, advertisedData.Length - 1);
                            break;
                    }
                }

                data.PacketCount += 1;

                // Becomes true from the sixth response for this address onwards.
                if (data.PacketCount > 5)
                {
                    data.ReachedPacketThreshold = true;
                }

                if (data.HasEnoughInformationToTryCreatingDevice() && !data.HaveCreatedDevice)
                {
                    // A false result leaves HaveCreatedDevice false, so a later packet retries.
                    // The callback runs while the lock is held.
                    data.HaveCreatedDevice = _onReadyToCreateDevice(data);
                }
            }
        }
    }
}
