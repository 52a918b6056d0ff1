/*
 * Mutable pairing of a spindown result with its update status: requested, in progress or
 * completed.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ISpindownUpdate
    {
        ISpindownResult Result { get; set; }
        SpindownUpdateStatus Status { get; set; }
    }
}
