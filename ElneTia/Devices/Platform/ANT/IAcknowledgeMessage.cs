/*
 * ANT message sent on a channel with acknowledgement; it tracks retry and checked-response counts
 * against their limits and checks each response.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public interface IAcknowledgeMessage : Interfaces.IANTMessage
    {
        int RetryCount { get; set; }
        int MaxRetries { get; }
        int CheckedResponses { get; set; }
        int WaitResponses { get; }
        bool CheckResponse(AntResponse response);
        byte Channel { get; }
    }
}
