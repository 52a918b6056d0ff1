namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public interface IAttribute
    {
        /// <summary>
        /// Raw bytes of the attribute as received.
        /// </summary>
        byte[] Value { get; }
    }
}
