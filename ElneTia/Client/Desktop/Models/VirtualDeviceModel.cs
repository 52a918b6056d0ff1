/*
 * Presents a configured virtual power source as a device model, so that its state, description and
 * power readings reach the UI like those of a physical device. The constructor wires three
 * reactive pipelines, one each for state, naming fields and power, from the discovery and
 * connector streams, and marshals each onto the main UI scheduler before setting properties. All
 * subscriptions are registered with one lifetime manager. Connecting happens through
 * configuration, so Connect and Forget do nothing, while Calibrate, SetTrainerMode and
 * SaveOutputCadenceOnly throw NotSupportedException.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class VirtualDeviceModel : DeviceModel
    {
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();

        public VirtualDeviceModel(IVirtualPowerDiscovery virtualPowerDiscovery, IVirtualPowerConnector virtualPowerConnector)
        {
            // Switch drops the previous device's state stream whenever a new device is configured,
            // and a null device yields one null state. CombineLatest emits only once both inputs
            // have produced a value. For example, competing false with Connected gives Connected,
            // while competing false with null or any other state gives NotEligible.
            virtualPowerDiscovery.ConfiguredDevice
                .Select(d => d != null
                    ? d.DeviceStateChanged.Select(changed => changed?.State).StartWith((DeviceState?) d.State)
                    : new DeviceState?[1].ToObservable())
                .Switch()
                .DistinctUntilChanged()
                .CombineLatest(virtualPowerConnector.IsACompetingPowerDeviceConnected, (virtualPowerState, haveCompetingPowerDevice) => new {haveCompetingPowerDevice, virtualPowerState})
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(tuple =>
                {
                    // A competing power device takes precedence over whatever state the virtual
                    // device reports.
                    if (tuple.haveCompetingPowerDevice)
                    {
                        State = DeviceState.UsingCompetingDevice;
                        return;
                    }

                    if (tuple.virtualPowerState == DeviceState.Connected)
                    {
                        State = DeviceState.Connected;
                        return;
                    }

                    State = DeviceState.NotEligible;
                }).RegisterWith(_lifetimeManager);

            // A null configuration, or a missing part of one, sets the matching text to null.
            virtualPowerDiscovery.ConfigurationSummary
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(configuration =>
                {
                    Name = configuration?.Manufacturer?.Name;
                    Type = configuration?.Model?.Name;
                    TrainerResistanceLevel = configuration?.ResistanceLevel?.Name;
                }).RegisterWith(_lifetimeManager);

            // For a null device the empty stream emits nothing, so Power keeps its last value
            // rather than being cleared.
            virtualPowerDiscovery.ConfiguredDevice
                .Select(device => device?.PowerUpdated.Select(update => update.Value) ?? Observable.Empty<int?>())
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(power => Power = power)
                .RegisterWith(_lifetimeManager);

            // Seeds the state shown until the combined state pipeline first emits.
            State = DeviceState.NotEligible;
        }

        public override void Connect(IDevice device)
        {
            // Do nothing. We connect or disconnect by configuring or forgetting.
        }

        /// <summary>
        /// Completes at once with null.
        /// </summary>
        public override System.Threading.Tasks.Task<IDevice> Forget()
        {
            return System.Threading.Tasks.Task.FromResult((IDevice) null);
        }

        public override IObservable<CalibrationHistoryModel> Calibrate()
        {
            // We can't calibrate virtual power.
            throw new NotSupportedException();
        }

        public override void SetTrainerMode(ITrainerMode mode)
        {
            // We can't change a virtual power's purpose.
            throw new NotSupportedException();
        }

        public override void SaveOutputCadenceOnly(bool outputCadenceOnly)
        {
            // We can't change a virtual power's purpose.
            throw new NotSupportedException();
        }
    }
}
