/*
 * Persists a device model's latest calibration as a new Calibration row for the saved device and
 * member, which the connect-time restore later reads back by newest Updated.
 */
using System;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    public class DeviceModelService : IDeviceModelService
    {
        private readonly IAccessor _accessor;
        private IUnitOfWork _unitOfWork;

        public DeviceModelService(IAccessor accessor) =>
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

        private IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = _accessor.Get<IUnitOfWork>());

        public void SaveCalibrationResult(DeviceModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // A model without a calibration result is a no-op rather than an error; only a null
            // model throws.
            if (model.LastCalibration == null)
            {
                return;
            }

            TrackingLastFileLogger.Log("Saving calibration result for " + model.SavedDevice.Id, GetType().Name);

            UnitOfWork.Create<Calibration>(
                c =>
                {
                    c.DeviceId = model.SavedDevice.Id;
                    c.MemberId = model.SavedDevice.MemberId;
                    c.Offset = model.LastCalibration.Offset;
                    c.Time = model.LastCalibration.Time;
                    c.Temperature = model.LastCalibration.Temperature;
                    c.AutoZeroStatus = model.LastCalibration.AutoZeroStatus;
                    // Restore orders by this UTC timestamp, so the row written last wins
                    // regardless of its calibration Time.
                    c.Updated = DateTime.UtcNow;
                });

            UnitOfWork.Commit();
        }
    }
}
