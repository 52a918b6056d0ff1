/*
 * Base for the mock devices. It forwards every constructor argument unchanged to AbstractDevice.
 * It also replaces real link handling with immediate state transitions.
 */
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Devices.Platform.Mock.Devices
{
    public abstract class MockAbstractDevice : AbstractDevice
    {
        protected MockAbstractDevice(string id, DeviceService deviceService, string name, NetworkType networkType,
            SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler) : base(
            id,
            deviceService,
            name,
            networkType,
            sensorType,
            deviceCategory,
            deviceScheduler
        )
        {

        }

        public override void Connect()
        {
            // With no link to wait for, connecting passes through Connecting straight to Connected
            // in one call.
            TransitionToConnecting();
            TransitionToConnected();
        }

        public override void Disconnect()
        {
            // Likewise, Disconnecting is followed at once by Disconnected.
            TransitionToDisconnecting();
            TransitionToDisconnected();
        }

        public void Interrupt()
        {
            // Only the interrupted transition runs here; no later state follows.
            TransitionToInterrupted();
        }
    }
}
