/*
 * Byte codes separating received ANT traffic from plain, burst and broadcast transmissions.
 */
namespace ElneTia.Devices.Studio.Ant
{
    public enum ActionType : byte
    {
        Reception               = 0,
        Transmission            = 1,
        BurstTransmission       = 2,
        BroadcastTransmission   = 3,
    }
}
