/*
 * Pairs a spindown result with the status of that update.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public class SpindownUpdate : ISpindownUpdate
    {
        public ISpindownResult Result { get; set; }
        public SpindownUpdateStatus Status { get; set; }
    }
}
