/*
 * Adapts a delegate that takes a name and an argument dictionary to DeviceFactory.Create.
 * Subclasses supply the display name and their own CanCreate test. Create passes an empty string
 * as the name and puts IdentityArgs under the key "identityArgs", filled from the given id, the
 * info's DeviceNumber and the fixed display name.
 */
namespace ElneTia.Devices.Platform.AndroidAnt
{
    using System.Collections.Generic;
    using ElneTia.Devices.Client.Interfaces;
    using ElneTia.Devices.HAL.AndroidAnt;

    public abstract class GenericDeviceFactory<TDevice> : DeviceFactory
        where TDevice : AbstractAntAndroidDevice
    {
        private readonly string _deviceName;
        private readonly System.Func<string, IDictionary<string, object>, TDevice> _factory;

        protected GenericDeviceFactory(string deviceName, System.Func<string, IDictionary<string, object>, TDevice> factory)
        {
            _deviceName = deviceName;
            _factory = factory;
        }

        public override AbstractAntAndroidDevice Create(string id, DeviceInfo deviceInfo, IDeviceService deviceService, IAndroidAntDeviceConnectorManager androidAntHardwareConnectorManager)
        {
            // Unlike the connector manager, which passes the type name, this passes an empty
            // string as the delegate's first argument.
            return _factory(
                string.Empty,
                new Dictionary<string, object>
                {
                    {
                        "identityArgs",
                        new AbstractAntAndroidDevice.IdentityArgs
                        {
                            Id = id,
                            DeviceNumber = deviceInfo.DeviceNumber,
                            Name = _deviceName,
                        }
                    },
                });
        }
    }
}
