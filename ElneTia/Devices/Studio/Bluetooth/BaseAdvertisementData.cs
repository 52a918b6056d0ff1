/*
 * Common Bluetooth advertisement fields, stamped with UTC ticks when created.
 */
using System;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public abstract class BaseAdvertisementData
    {
        protected BaseAdvertisementData()
        {
            Timestamp = DateTime.UtcNow.Ticks;
        }
        
        public long Timestamp { get; }

        public string BleId { get; set; }

        public string Name { get; set; }

        public short Rssi { get; set; }

        public byte[][] Services { get; set; }

        public virtual bool IsSimilarTo(BaseAdvertisementData ad)
        {
            // Rssi and Timestamp are not compared, so the same content at another signal strength
            // counts as similar; BleId on this object and both Services arrays must be non-null.
            return BleId.Equals(ad.BleId)
                   && string.Equals(Name, ad.Name)
                   && Services.ContentEquals(ad.Services);
        }
    }
}
