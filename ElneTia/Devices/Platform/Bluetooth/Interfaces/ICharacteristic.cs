/*
 * A characteristic keyed by raw UUID bytes for itself and its service, fed received attributes.
 */
namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public interface ICharacteristic
    {
        byte[] Uuid { get; }
        byte[] ServiceUuid { get; }
        void HandleAttributeReceived(IAttribute attribute);
        bool IsOptional { get; }
        void SetUnavailable();
    }
}
