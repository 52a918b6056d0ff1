/*
 * Windows advertisement adding type, a BLE timestamp, data sections and manufacturer data.
 */
using System;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public class WindowsAdvertisementData : BaseAdvertisementData
    {

        public int AdvertisementType { get; set; }

        public DateTimeOffset BleTimestamp { get; set; }

        public byte[][] DataSections { get; set; }

        public byte[][] ManufacturerData { get; set; }

        public override bool IsSimilarTo(BaseAdvertisementData ad)
        {
            if (!(ad is WindowsAdvertisementData other))
                return false;
            // Type is checked first; BleTimestamp is left out, so repeated broadcasts of identical
            // content still count as similar. DataSections and ManufacturerData must be non-null.
            return AdvertisementType == other.AdvertisementType
                   && base.IsSimilarTo(other)
                   && DataSections.ContentEquals(other.DataSections) 
                   && ManufacturerData.ContentEquals(other.ManufacturerData);
        }
    }
}
