/*
 * Counts sightings of an ANT device and records every device type id it was seen with. The count
 * starts at 1 on construction and stops growing at a minimum supplied by the caller.
 */
using System.Collections.Generic;

namespace ElneTia.Devices.Platform.ANT
{
    internal class PendingAntDevice
    {
        public Dictionary<byte, bool> DeviceTypesSeen = new Dictionary<byte, bool>();

        public PendingAntDevice(byte deviceTypeId)
        {
            SeenCount = 1;
            DeviceTypesSeen[deviceTypeId] = true;
        }

        public void TypeSeen(byte deviceTypeId, int min)
        {
            // With min 3, the count goes 1, 2, 3 and then stays at 3, while type ids keep being
            // recorded.
            if (SeenCount < min)
            {
                SeenCount++;
            }

            DeviceTypesSeen[deviceTypeId] = true;
        }

        public int  SeenCount     { get; set; }
        public bool IsPossibleKickr { get; set; }
    }
}
