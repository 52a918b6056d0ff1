// Stand-in for Xamarin.Mac's CoreBluetooth bindings (macOS only, no Bluetooth stack here): the
// central manager never powers on, so scanning finds nothing and no peripheral events are raised.
using System;
using System.Linq;
using CoreFoundation;
using Foundation;

namespace CoreBluetooth
{
    public enum CBCentralManagerState
    {
        Unknown,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn
    }

    public enum CBPeripheralState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    [Flags]
    public enum CBCharacteristicProperties
    {
        Broadcast = 1,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32
    }

    public enum CBCharacteristicWriteType
    {
        WithResponse,
        WithoutResponse
    }

    public enum CBError
    {
        Unknown,
        InvalidParameters,
        InvalidHandle,
        NotConnected,
        OutOfSpace,
        OperationCancelled,
        ConnectionTimeout
    }

    public static class CBErrorExtensions
    {
        private static readonly NSString Domain = new NSString("CBErrorDomain");

        public static NSString GetDomain(this CBError self) => Domain;
    }

    public static class CBAdvertisement
    {
        public static readonly NSString DataLocalNameKey = new NSString("kCBAdvDataLocalName");
        public static readonly NSString DataServiceUUIDsKey = new NSString("kCBAdvDataServiceUUIDs");
    }

    public class CBUUID : NSObject
    {
        private CBUUID(NSData data)
        {
            Data = data;
        }

        public NSData Data { get; }

        public static CBUUID FromBytes(byte[] bytes) => new CBUUID(NSData.FromArray(bytes));
    }

    public class PeripheralScanningOptions
    {
        public bool AllowDuplicatesKey { get; set; }
    }

    public class CBCentralManager : NSObject
    {
        /// <summary>
        /// The queue is ignored. A real manager delivers its events on the queue it was given.
        /// </summary>
        public CBCentralManager(DispatchQueue queue)
        {
        }

        /// <summary>
        /// Fixed at Unsupported, and UpdatedState is never raised. A real manager raises
        /// UpdatedState after creation and can report PoweredOn.
        /// </summary>
        public CBCentralManagerState State => CBCentralManagerState.Unsupported;

        public event EventHandler UpdatedState;
        public event EventHandler<CBDiscoveredPeripheralEventArgs> DiscoveredPeripheral;
        public event EventHandler<CBPeripheralEventArgs> ConnectedPeripheral;
        public event EventHandler<CBPeripheralErrorEventArgs> DisconnectedPeripheral;
        public event EventHandler<CBPeripheralErrorEventArgs> FailedToConnectPeripheral;

        public void ScanForPeripherals(CBUUID[] peripheralUuids, PeripheralScanningOptions options)
        {
        }

        public void StopScan()
        {
        }

        /// <summary>
        /// Does nothing, so ConnectedPeripheral and FailedToConnectPeripheral never fire.
        /// CoreBluetooth answers a connect request with one of them.
        /// </summary>
        public void ConnectPeripheral(CBPeripheral peripheral, NSDictionary options)
        {
        }

        public void CancelPeripheralConnection(CBPeripheral peripheral)
        {
        }
    }

    public class CBPeripheral : NSObject
    {
        /// <summary>
        /// Each stub peripheral gets a new random identifier when created. CoreBluetooth gives the
        /// same device the same identifier across scans.
        /// </summary>
        public NSUuid Identifier { get; } = new NSUuid(Guid.NewGuid());

        /// <summary>
        /// Always Disconnected. In CoreBluetooth the state moves through Connecting and Connected
        /// as a connection proceeds.
        /// </summary>
        public CBPeripheralState State { get; } = CBPeripheralState.Disconnected;

        public CBService[] Services { get; }

        public NSNumber RSSI { get; }

        public event EventHandler<NSErrorEventArgs> DiscoveredService;
        public event EventHandler<CBServiceEventArgs> DiscoveredCharacteristic;
        public event EventHandler<NSErrorEventArgs> RssiUpdated;
        public event EventHandler<CBRssiEventArgs> RssiRead;
        public event EventHandler<CBCharacteristicEventArgs> UpdatedCharacterteristicValue;
        public event EventHandler<CBCharacteristicEventArgs> WroteCharacteristicValue;
        public event EventHandler<CBCharacteristicEventArgs> UpdatedNotificationState;

        public void ReadRSSI()
        {
        }

        public void DiscoverServices(CBUUID[] services)
        {
        }

        public void DiscoverCharacteristics(CBUUID[] charactersticUUIDs, CBService forService)
        {
        }

        public void SetNotifyValue(bool enabled, CBCharacteristic characteristic)
        {
        }

        public void WriteValue(NSData data, CBCharacteristic characteristic, CBCharacteristicWriteType type)
        {
        }

        public void ReadValue(CBCharacteristic characteristic)
        {
        }
    }

    public class CBService : NSObject
    {
        /// <summary>
        /// Settable here, so code can build services by hand. In Xamarin.Mac, CBService exposes
        /// UUID and Characteristics as read-only, filled in by discovery.
        /// </summary>
        public CBUUID UUID { get; set; }

        public CBCharacteristic[] Characteristics { get; set; }
    }

    public class CBCharacteristic : NSObject
    {
        public CBUUID UUID { get; set; }

        public CBService Service { get; set; }

        /// <summary>
        /// Settable here. In Xamarin.Mac, CBCharacteristic exposes Value and Properties as
        /// read-only, and CoreBluetooth updates Value on a read or a notification.
        /// </summary>
        public NSData Value { get; set; }

        public CBCharacteristicProperties Properties { get; set; }
    }

    public class CBPeripheralEventArgs : EventArgs
    {
        public CBPeripheral Peripheral { get; set; }
    }

    public class CBPeripheralErrorEventArgs : EventArgs
    {
        public CBPeripheral Peripheral { get; set; }

        public NSError Error { get; set; }
    }

    public class CBDiscoveredPeripheralEventArgs : EventArgs
    {
        public CBPeripheral Peripheral { get; set; }

        public NSDictionary AdvertisementData { get; set; }

        public NSNumber RSSI { get; set; }
    }

    public class CBServiceEventArgs : NSErrorEventArgs
    {
        public CBServiceEventArgs(CBService service, NSError error) : base(error)
        {
            Service = service;
        }

        public CBService Service { get; }
    }

    public class CBCharacteristicEventArgs : NSErrorEventArgs
    {
        public CBCharacteristicEventArgs(CBCharacteristic characteristic, NSError error) : base(error)
        {
            Characteristic = characteristic;
        }

        public CBCharacteristic Characteristic { get; }
    }

    public class CBRssiEventArgs : NSErrorEventArgs
    {
        public CBRssiEventArgs(NSNumber rssi, NSError error) : base(error)
        {
            Rssi = rssi;
        }

        public NSNumber Rssi { get; }
    }
}
