namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    /// <summary>
    /// Subscribed for notifications after connecting.
    /// </summary>
    public interface INeedsNotifications : ICharacteristic
    {
    }
}
