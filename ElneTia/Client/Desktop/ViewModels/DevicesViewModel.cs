/*
 * Backs the devices screen by deriving adapter availability flags and a physical device count from
 * the bound DevicesModel, and by exposing commands that open help, open virtual power settings or
 * save the panel setting. The constructor wires every pipeline and creates every command.
 * Services, navigation and the member cache are resolved through GetDependency. The virtual power
 * panel flag flows in from MemberModelCache.Current and flows back out through
 * PersistVirtualPowerPanelState, which writes it to the cache before saving.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class DevicesViewModel : ViewModel<DevicesModel>, ITitled
    {
        // Commands
        public ReactiveCommand<Unit, Unit> ShowHelp;

        public ReactiveCommand<object, Unit> ShowVirtualPowerSettings;

        public ReactiveCommand<Unit, Unit> PersistVirtualPowerPanelState;

        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        private readonly IDeviceLifecycleController _deviceLifecycleController;

        private DevicesNavigation _navigation;

        // As Properties
        private readonly ObservableAsPropertyHelper<bool> _antAvailable;
        private readonly ObservableAsPropertyHelper<bool> _bluetoothAvailable;
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        private readonly ISubject<bool>        _legacyAntDeviceConnected = new Subject<bool>();
        private readonly ObservableAsPropertyHelper <int> _deviceFoundCount;
        private readonly ObservableAsPropertyHelper<bool> _searchingAvailable;

        private bool _showVirtualPowerPanel;

        /// <summary>
        /// Throws ArgumentNullException for a null controller before any subscription is made.
        /// </summary>
        public DevicesViewModel(IAccessor accessor, IDeviceLifecycleController deviceLifecycleController) : base(accessor)
        {
            if (deviceLifecycleController == null)
            {
                throw new ArgumentNullException(nameof(deviceLifecycleController));
            }

            _deviceLifecycleController = deviceLifecycleController;

            //Subscribe to local Property
            this.WhenAnyValue(vm => vm.MemberModelCache.Current.ShowVirtualPowerPanel)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(m => ShowVirtualPowerPanel = m)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.AntAvailable)
                .ToProperty(this, vm => vm.AntAvailable, out _antAvailable)
                .RegisterWith(this);

            // Bluetooth counts as available when either adapter reports it, so bt=false and
            // bg=true yields true.
            this.WhenAnyValue(vm => vm.Model.BluetoothAvailable, vm => vm.Model.BluegigaAvailable,
                    (bt, bg) => bt || bg)
                .ToProperty(this, vm => vm.BluetoothAvailable, out _bluetoothAvailable)
                .RegisterWith(this);

            // The count change is only a trigger; the value is recomputed as the number of
            // PhysicalDeviceModel entries, so three devices with one virtual device give 2.
            this.WhenAnyValue(vm => vm.Model.Devices.Count)
                .Select(_ => Model.Devices.Count(d => d is PhysicalDeviceModel))
                .ToProperty(this, vm => vm.DeviceFoundCount, out _deviceFoundCount)
                .RegisterWith(this);

            // Searching is possible when any of the three adapters is available, and false only
            // when all are unavailable.
            this.WhenAnyValue(vm => vm.Model.BluetoothAvailable, vm => vm.Model.BluegigaAvailable, vm => vm.Model.AntAvailable,
                    (bt, bg, ant) => bt || bg || ant)
                .ToProperty(this, vm => vm.SearchingAvailable, out _searchingAvailable)
                .RegisterWith(this);

            // Only true signals pass, and each one is delayed by one second and moved to the main
            // thread before the legacy ANT notice is shown.
            this.WhenAnyObservable(vm => vm.Model.LegacyAntDeviceConnected)
                .Where(c => c)
                .Delay(TimeSpan.FromSeconds(1))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ => await Navigation.NotifyLegacyAntAsync(this))
                .RegisterWith(this);

            ShowHelp = ReactiveCommand.CreateFromObservable(() =>
            {
                Navigation.ShowHelp(this);
                return Observable.Return(Unit.Default);
            });

            PersistVirtualPowerPanelState = ReactiveCommand.CreateFromTask(DoPersistVirtualPowerPanelState);
            ShowVirtualPowerSettings = DisablingCommand.CreateFromTask(_ => Navigation.ShowVirtualPowerSettings(this));
        }

        /// <summary>
        /// Resolved on first access and cached in _navigation for later calls.
        /// </summary>
        public DevicesNavigation Navigation => _navigation ?? (_navigation = GetDependency<DevicesNavigation>());

        public bool AntAvailable => _antAvailable.Value;

        public bool BluetoothAvailable => _bluetoothAvailable.Value;

        public IReactiveList<DeviceModel> Devices => Model.Devices;

        public IObservable<bool> LegacyAntDeviceConnected => _legacyAntDeviceConnected;

        /// <summary>
        /// Builds a new pipeline on each access, dropping null device information and delivering
        /// results on the main thread.
        /// </summary>
        public IObservable<IDeviceInformation> SearchingForPowerBeamPro => _deviceLifecycleController.SearchingForDevice
            .Where(d => d != null)
            .ObserveOn(RxApp.MainThreadScheduler);

        public int DeviceFoundCount => _deviceFoundCount.Value;

        /// <summary>
        /// Unlike Navigation, this is resolved again on every access rather than cached.
        /// </summary>
        private MemberModelCache MemberModelCache => GetDependency<MemberModelCache>();

        public bool SearchingAvailable => _searchingAvailable.Value;

        public string Title => "Devices";

        public VirtualPowerDeviceViewModel VirtualPowerDeviceViewModel => GetDependency<VirtualPowerDeviceViewModel>();


        public bool ShowVirtualPowerPanel
        {
            get => _showVirtualPowerPanel;
            // Raises a change notification only when the new value differs from the current one.
            set => this.RaiseAndSetIfChanged(ref _showVirtualPowerPanel, value);
        }

        private Task DoPersistVirtualPowerPanelState()
        {
            // The flag must be copied into the cached model first, because Save receives that same
            // cached object.
            MemberModelCache.Current.ShowVirtualPowerPanel = ShowVirtualPowerPanel;
            return GetDependency<IMemberModelService>().Save(MemberModelCache.Current);
        }
    }
}
