using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Keeps the trainer settings in the TrainerSettings rows, one per member and saved device.
    /// </summary>
    public class TrainerService : ITrainerService
    {
        private readonly IUnitOfWork _unitOfWork;

        public TrainerService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// A device without settings gets its row, with PowerMatch Auto as DevicePersistence
        /// creates one, so the trainer options have something to save into.
        /// </summary>
        public TrainerSettings Get(Device device)
        {
            var settings = _unitOfWork.Query<TrainerSettings>()
                .FirstOrDefault(s => s.DeviceId == device.Id && s.MemberId == device.MemberId);
            if (settings != null)
            {
                return settings;
            }

            settings = _unitOfWork.Create<TrainerSettings>(s =>
            {
                s.DeviceId = device.Id;
                s.MemberId = device.MemberId;
                s.PowerMatch = PowerMatch.Auto;
            });
            _unitOfWork.Commit();
            return settings;
        }

        public void Save(TrainerSettings settings)
        {
            _unitOfWork.Save(settings);
            _unitOfWork.Commit();
        }
    }
}
