/*
 * Stages a spindown update can report: requested, in progress and completed.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public enum SpindownUpdateStatus
    {
        Requested,
        InProgress,
        Completed,
    }
}
