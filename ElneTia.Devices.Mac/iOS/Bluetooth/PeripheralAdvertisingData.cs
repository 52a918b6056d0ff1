/*
 * Pairs a discovered CBPeripheral with an AdvertisingData built from its hex device id and raw
 * identifier bytes, and keeps a counter that code in the assembly can read and set.
 */
using Newtonsoft.Json;
using CoreBluetooth;
using Foundation;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client;
using System.Reactive.Concurrency;

namespace ElneTia.Devices.iOS.Bluetooth
{
    public class PeripheralAdvertisingData
    {
        public PeripheralAdvertisingData(CBPeripheral peripheral)
        {
            Peripheral = peripheral;
            // The device id and the identifier bytes both come from the same peripheral
            // Identifier.
            AdvertisingData = new AdvertisingData(peripheral.GetDeviceId(), peripheral.Identifier.GetBytes(), 0);
        }

        public CBPeripheral Peripheral { get; }
        internal AdvertisingData AdvertisingData { get; }

        internal int SeenCount { get; set; }
    }
}
