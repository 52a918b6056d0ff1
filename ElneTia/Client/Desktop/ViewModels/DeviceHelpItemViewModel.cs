/*
 * Presents one device in a help list. Its State and Name track the wrapped model reactively, and
 * two commands act on it: Connect passes the model's device to the model's own Connect method, and
 * ViewSettings passes this item to the navigation object.
 */
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class DeviceHelpItemViewModel : ItemViewModel<DeviceModel>
    {
        private readonly ObservableAsPropertyHelper<DeviceState> _state;
        private readonly ObservableAsPropertyHelper<string> _name;

        public DeviceHelpItemViewModel(DeviceHelpItemNavigation navigation)
        {
            // WhenAnyValue emits again when Model is replaced or its State changes, and ToProperty
            // turns that stream into the read-only State value.
            _state = this.WhenAnyValue(vm => vm.Model.State)
                .ToProperty(this, vm => vm.State)
                .RegisterWith(this);

            _name = this.WhenAnyValue(vm => vm.Model.Name)
                .ToProperty(this, vm => vm.Name)
                .RegisterWith(this);

            Connect = DisablingCommand.CreateFromTask<Unit>(_ =>
            {
                Model.Connect(Model.Device);
                return Task.FromResult(Unit.Default);
            }, null, 500);

            ViewSettings = DisablingCommand.CreateFromTask(_ => navigation.SelectDevice(this), null, 500);
        }

        public ReactiveCommand<object, Unit> Connect { get; }
        public ReactiveCommand<object, Unit> ViewSettings { get; }

        public DeviceState State => _state.Value;
        public string Name => _name.Value;
    }
}
