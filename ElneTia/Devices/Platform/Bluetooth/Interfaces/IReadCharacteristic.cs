namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    /// <summary>
    /// Read once after connecting.
    /// </summary>
    public interface IReadCharacteristic : ICharacteristic
    {
    }
}
