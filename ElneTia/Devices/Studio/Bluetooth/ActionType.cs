/*
 * Byte codes for recorded Bluetooth actions: advertising data, reception, transmission, start and
 * end, plus a separate result of failure, success or not applicable.
 */
namespace ElneTia.Devices.Studio.Bluetooth
{
    public enum ActionType: byte
    {
        AdvertisingData             = 0,
        Reception                   = 1,
        Transmission                = 2,
        Start                       = 3,
        End                         = 4,
    }

    public enum BluetoothActionResult : byte
    {
        Failure                     = 0,
        Success                     = 1,
        NotApplicable               = 2
    }
}
