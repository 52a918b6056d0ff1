/*
 * Backs the searching-for-device screen for a device being paired. It shows the device's ANT ID
 * and offers a Cancel command. Cancel disconnects the matching interrupted connection, marks the
 * member's saved device as unpaired, and stops pairing through the lifecycle controller. It then
 * hands back the Hide stream, which fires once the controller reports no device is being searched
 * for.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PowerBeamProSearchingViewModel : ViewModel<IDeviceInformation>
    {
        private readonly IDeviceService _deviceService;
        private readonly IDeviceLifecycleController _lifecycleController;
        private readonly ObservableAsPropertyHelper<string> _id;

        public PowerBeamProSearchingViewModel(IAccessor accessor, IDeviceService deviceService, IDeviceLifecycleController lifecycleController)
            : base(accessor)
        {
            _deviceService = deviceService;
            _lifecycleController = lifecycleController;

            // Keeps only the part of the device Id before the first colon. For example, "1234:5"
            // shows as "ANT ID 1234", and an Id without a colon is shown whole.
            this.WhenAny(vm => vm.Model.Id, id => $"ANT ID {id.Value.Split(':').FirstOrDefault()}")
                .ToProperty(this, vm => vm.Id, out _id)
                .RegisterWith(this);

            Cancel = ReactiveCommand.CreateFromObservable(() =>
            {
                TryToDisconnect();
                ForgetDevice();
                _lifecycleController.StopParing(Model);
                return Hide;
            });
        }

        public string Id => _id.Value;

        public ReactiveCommand<Unit, Unit> Cancel { get; private set; }

        /// <summary>
        /// Emits only when the searched-for device becomes null, and delivers on the UI thread so
        /// the view can close itself.
        /// </summary>
        public IObservable<Unit> Hide => _lifecycleController.SearchingForDevice
            .Where(d => d == null)
            .Select(_ => Unit.Default)
            .ObserveOn(RxApp.MainThreadScheduler);

        private void ForgetDevice()
        {
            var device = GetSavedDevice();
            if (device != null)
            {
                device.Paired = false;
                UnitOfWork.Save(device);
                UnitOfWork.Commit();
            }
        }

        private Device GetSavedDevice()
        {
            var member = MemberService.CurrentMember;
            if (member == null)
            {
                return null;
            }

            // Matches on both device Id and member, so only the current member's saved record is
            // unpaired.
            return UnitOfWork.Query<Device>().FirstOrDefault(d => d.DeviceId == Model.Id && d.MemberId == member.Id);
        }

        private void TryToDisconnect()
        {
            // Only devices in InterruptedDevices are disconnected. If no interrupted device
            // matches, nothing is disconnected.
            var device = _deviceService.InterruptedDevices.FirstOrDefault(d => d.DeviceInformation.Id == Model.Id);
            if (device != null)
            {
                _deviceService.DisconnectDevice(device);    
            }
        }
    }
}
