/*
 * ANT message that can tell whether a given response belongs to it.
 */
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    public interface IResponseCorrelatingMessage : IANTMessage
    {
        bool CorrelatesToResponse(AntResponse response);
    }
}
