/*
 * Pairs an ANT device with a Bluetooth device when the last space-separated word of the Bluetooth
 * name, read as hexadecimal, equals the ANT FriendlyId read as decimal.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Bluetooth;

using System;
using System.Linq;
using System.Globalization;

namespace ElneTia.Devices.Client.DualbandDetection.Detectors
{
    internal class DualbandDetectorForAntDeviceFriendlyNameInBluetoothName : IDualbandDetectionHeuristic
    {
        public bool AreDevicesMatched(AbstractAntDevice antDevice, AbstractBluetoothDevice bluetoothDevice)
        {
            try {
                // Example: the name "Trainer 1A2B" gives "1A2B", which is 6699, so it matches
                // FriendlyId "6699". A null name gives null through ?., and a name of only spaces
                // makes Last() throw on an empty array.
                var bluetoothDeviceNameLastComponent = bluetoothDevice.Name?
                                                                      .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)?
                                                                      .Last();
                if (string.IsNullOrEmpty(bluetoothDeviceNameLastComponent))
                {
                    return false;
                }

                // HexNumber accepts no sign or 0x prefix, so such words fail to parse and the
                // result is false.
                bool isValidHexNumber = int.TryParse(bluetoothDeviceNameLastComponent, NumberStyles.HexNumber, null, out int bluetoothNumber);
                return int.TryParse(antDevice.FriendlyId, out int antNumber)
                    && isValidHexNumber
                    && bluetoothNumber == antNumber;
            } catch {
                // Any exception, such as Last() on an empty word list, ends as no match instead of
                // reaching the caller.
                return false;
            }
        }
    }
}
