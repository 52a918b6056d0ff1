/*
 * Helpers for CoreBluetooth peripherals: one derives a string device id from the peripheral's
 * identifier bytes, and the other throws if two peripheral references are not the same object.
 */
using System;
using Newtonsoft.Json;
using CoreBluetooth;
using Foundation;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.iOS.Bluetooth
{
	public static class CBPeripheralExtensions
	{
		public static string GetDeviceId(this CBPeripheral peripheral)
		{
			// BitConverter.ToString writes the bytes as hyphen-separated hex pairs, so the id
			// looks like "0A-1B-...".
			return BitConverter.ToString(peripheral.Identifier.GetBytes());
		}

		public static void AssertIsSameAs(this CBPeripheral a, CBPeripheral b)
		{
            // Both sides are cast to object so that the test compares references, and any
            // overloaded == operator is bypassed.
            if ((object)a != (object)b)
            {
                throw new Exception("Critical CBCentralManagerAssumptionError: CBCentralManager changed the CBPeripheral for the device.");
            }
		}
	}
}
