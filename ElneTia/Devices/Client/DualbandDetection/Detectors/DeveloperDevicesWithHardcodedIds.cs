/*
 * Matches an ANT device to a Bluetooth device only when both ids appear together in one entry of a
 * fixed table, ignoring names and every other property.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Bluetooth;

using System;

namespace ElneTia.Devices.Client.DualbandDetection.Detectors
{
    public class DeveloperDevicesWithHardcodedIds : IDualbandDetectionHeuristic
    {
        /// <summary>
        /// Item1 is compared with the ANT id and Item2 with the Bluetooth id, so a match needs both
        /// from the same tuple; one entry's ANT id with another entry's Bluetooth id gives false.
        /// </summary>
        private Tuple<string, string>[] _hardcodedIds = new Tuple<string, string>[]
        {
            new Tuple<string, string>("7897882", "FF:D7:CC:2D:AB:2E"),
            new Tuple<string, string>("33562:120:1", "BD-A7-90-70-6F-05-44-93-83-BE-EE-5B-A7-47-42-5F"),
            new Tuple<string, string>("7964923", "EA:39:D1:61:3E:08"),
            new Tuple<string, string>("35067:121:1", "A9-F4-C3-5B-1D-B8-49-17-8E-EB-E3-5F-2F-3A-D1-BE"),
            new Tuple<string, string>("7870128", "F9:FB:39:05:68:62"),
            new Tuple<string, string>("5808:120:1", "BD-EF-0D-66-8B-42-47-F8-83-A9-8F-73-58-61-28-FE"),
        };

        public bool AreDevicesMatched(AbstractAntDevice antDevice, AbstractBluetoothDevice bluetoothDevice)
        {
            foreach (var item in _hardcodedIds)
            {
                // String == compares ordinally and case-sensitively, so an id differing only in
                // letter case or separator does not match, and a null id never matches.
                if (item.Item1 == antDevice.Id && item.Item2 == bluetoothDevice.Id)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
