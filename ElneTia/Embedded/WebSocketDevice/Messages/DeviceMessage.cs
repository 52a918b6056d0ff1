/*
 * Abstract base class for the device messages; it adds no members.
 */
using JetBrains.Annotations;

namespace ElneTia.Embedded.WebSocketDevice.Messages
{
    public abstract class DeviceMessage
    {
        protected DeviceMessage()
        {
        }
    }
}
