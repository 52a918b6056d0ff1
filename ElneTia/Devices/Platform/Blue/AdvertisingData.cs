/*
 * Collects what is learned about one advertising device across packets: its id, signal strength,
 * name and distinct service payloads, plus flags that track the packet count and whether a device
 * was already created from it.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Devices.Platform.Blue
{
    public class AdvertisingData
    {
        public AdvertisingData(string deviceId, byte[] rawId = null, byte addressType = 0x00)
        {
            Id = deviceId;
            RawId = rawId;
            AddressType = addressType;
            Services = new List<byte[]>();
            Name = null;
        }

        public string Id { get; private set; }
        public byte[] RawId { get; private set; }
        public sbyte Rssi { get; set; }
        public byte AddressType { get; private set; }
        public string Name { get; set; }
        public List<byte[]> Services { get; }

        public int PacketCount { get; set; }
        public bool ReachedPacketThreshold { get; set; }
        public bool HaveCreatedDevice { get; set; }

        public bool HasEnoughInformationToTryCreatingDevice()
        {
            // Creation is attempted only once a non-blank name and at least one service have both
            // been seen.
            return !string.IsNullOrWhiteSpace(Name) && Services.Any();
        }

        public void AddService(byte[] service)
        {
            // not found
            if (!Services.Any(s => s.SequenceEqual(service)))
            {
                // Matching uses SequenceEqual on content, because two arrays with the same bytes
                // are not equal by reference. A repeated service is therefore stored once.
                Services.Add(service);
            }
        }
    }
}
