/*
 * ERG trainer mode with a target Power stored as ushort, so 0 to 65535; it implements two
 * ITrainerMode interfaces from different namespaces.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using Newtonsoft.Json;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IErgMode : ITrainerMode, ElneTia.Shared.Services.Interfaces.ITrainerMode
    {
        ushort Power { get; }
    }
}
