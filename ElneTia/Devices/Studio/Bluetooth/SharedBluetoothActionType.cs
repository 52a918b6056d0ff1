/*
 * Byte codes for Bluetooth operations, mostly as request and result pairs: reading and writing
 * values, getting services, characteristics and RSSI, notify or indicate setup, and native Windows
 * GATT service queries.
 */
namespace ElneTia.Devices.Studio.Bluetooth
{
    public enum SharedBluetoothActionType : byte
    {
        ReadCharacteristicValue = 0,
        ReadCharacteristicValueResult = 1,
        ReceivedCharacteristicValue = 2,
        WriteWithResponse = 3,
        WriteWithoutResponse = 4,
        GetCharacteristics = 5,
        GetCharacteristicsResult = 6,
        GetServices = 7,
        GetServicesResult = 8,
        GetRssi = 9,
        RssiResult = 10,
        SetNotifyOrIndicate = 11,
        SetNotifyOrIndicateResult = 12,
        WriteResult = 13,
        NativeWindowsGetGattServices = 14,
        NativeWindowsGetGattServicesResult = 15,
    }
}
