/*
 * Power device that holds a settable reference to a trainer.
 */
using System.Reactive.Linq;
using System.Reactive;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IVirtualPowerDevice : IPowerDevice
    {
        ITrainer Trainer { get; set; }
    }
}
