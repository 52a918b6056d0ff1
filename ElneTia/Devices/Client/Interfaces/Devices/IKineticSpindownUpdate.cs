/*
 * Spindown update that also carries a settable kinetic-specific result.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IKineticSpindownUpdate : ISpindownUpdate
    {
        IKineticSpindownResult KineticResult { get; set; }
    }
}
