/*
 * Anything that can produce an ANT message on request.
 */
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    public interface IANTMessage
    {
        ANTMessage GetMessage();
    }
}
