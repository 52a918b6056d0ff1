/*
 * Stores spindown calibration results. It subscribes to each connected spindown-capable device's
 * SpindownCompleted stream and saves every result as a Calibration record for the stored device
 * and its member.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services
{
    [Preserve(AllMembers = true)]
    public class SpindownCalibrationHandler : CalibrationHandler<ISpindownCalibratable, ISpindownResult>
    {
        public SpindownCalibrationHandler(IAccessor accessor, Interfaces.IDevicePersistence devicePersistence) : base(accessor, devicePersistence)
        {
        }

        protected override System.IDisposable Subscribe(ISpindownCalibratable calibratable)
        {
            // The returned subscription is what the base class tracks per device and releases when
            // the device is no longer connected.
            return calibratable.SpindownCompleted.Subscribe(result => OnCalibrationComplete(calibratable, result));
        }

        protected override void OnCalibrationComplete(ISpindownCalibratable spindownCalibratable, ISpindownResult result)
        {
            TrackingLastFileLogger.Log("Saving calibration result for " + spindownCalibratable.Id, GetType().Name);

            // Throws when no member is signed in, so no record is created in that case.
            var savedDevice = GetSavedDevice(spindownCalibratable);

            UnitOfWork.Create<Calibration>(calibration =>
            {
                calibration.DeviceId = savedDevice.Id;
                // The member id comes from the stored device record rather than from the current
                // member directly.
                calibration.MemberId = savedDevice.MemberId;
                calibration.Time = result.Time;
                calibration.Temperature = result.Temperature;
                calibration.Offset = result.Offset;
                calibration.AutoZeroStatus = 255;
                calibration.Updated = System.DateTime.UtcNow;
            });

            // The record is stored only at this Commit. Each spindown result is saved as its own
            // commit.
            UnitOfWork.Commit();
        }
    }
}
