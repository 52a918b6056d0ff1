using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Keeps the member's trainer mode outside ERG (resistance or standard) in the trainer settings
    /// of the saved device, so DeviceController.SetTrainerTestMode returns to the mode chosen last.
    /// </summary>
    public class TrainerModeManager : ITrainerModeManager
    {
        private readonly IMemberService _memberService;
        private readonly IDevicePersistence _devicePersistence;
        private readonly ITrainerService _trainerService;

        public TrainerModeManager(IMemberService memberService, IDevicePersistence devicePersistence, ITrainerService trainerService)
        {
            _memberService = memberService;
            _devicePersistence = devicePersistence;
            _trainerService = trainerService;
        }

        /// <summary>
        /// Null when the device is not saved for the member or no mode is kept; the caller then
        /// takes the trainer's default.
        /// </summary>
        public ITrainerMode GetTestMode(ITrainerDevice device, int memberId)
        {
            var savedDevice = _devicePersistence.GetDevice(device.Id, memberId);
            return savedDevice == null ? null : _trainerService.Get(savedDevice).GetMode();
        }

        /// <summary>
        /// ERG targets change with the workout and are not kept, so they leave the saved mode as
        /// it is; with no member signed in or no saved device nothing is saved.
        /// </summary>
        public void TrySaveTestMode(ITrainerMode mode, ITrainerDevice trainer)
        {
            var member = _memberService.CurrentMember;
            if (member == null || !(mode is IResistanceMode || mode is IStandardMode))
            {
                return;
            }

            var savedDevice = _devicePersistence.GetDevice(trainer.Id, member.Id);
            if (savedDevice == null)
            {
                return;
            }

            var settings = _trainerService.Get(savedDevice);
            settings.SetMode(mode);
            _trainerService.Save(settings);
        }
    }
}
