/*
 * Saves each finished kinetic spindown calibration as a Calibration row. Subscribe links a
 * device's KineticSpindownCompleted stream to OnCalibrationComplete, and the subscription is
 * returned to the base handler. Each result is then logged, matched to the device's saved record,
 * and written and committed through UnitOfWork.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services
{
    [Preserve(AllMembers = true)]
    public class InrideSpindownCalibrationHandler : CalibrationHandler<IKineticSpindownCalibratable, IKineticSpindownResult>
    {
        public InrideSpindownCalibrationHandler(IAccessor accessor, Interfaces.IDevicePersistence devicePersistence) : base(accessor, devicePersistence)
        {
        }

        protected override System.IDisposable Subscribe(IKineticSpindownCalibratable calibratable)
        {
            return calibratable.KineticSpindownCompleted.Subscribe(result => OnCalibrationComplete(calibratable, result));
        }

        protected override void OnCalibrationComplete(IKineticSpindownCalibratable spindownCalibratable, IKineticSpindownResult result)
        {
            TrackingLastFileLogger.Log("Saving calibration result for " + spindownCalibratable.Id, GetType().Name);

            // This throws InvalidOperationException when no member is signed in, so no row is
            // created.
            var savedDevice = GetSavedDevice(spindownCalibratable);

            // 255 fills AutoZeroStatus because this result provides none, matching the standard
            // spindown handler.
            UnitOfWork.Create<Calibration>(calibration =>
            {
                calibration.DeviceId = savedDevice.Id;
                calibration.MemberId = savedDevice.MemberId;
                // Only the time is taken from this result. Temperature and offset are left unset,
                // unlike the standard spindown handler, which copies both.
                calibration.Time = result.Time;
                calibration.AutoZeroStatus = 255;
                // Updated is the UTC time of saving, not the time the calibration ran.
                calibration.Updated = System.DateTime.UtcNow;
            });

            UnitOfWork.Commit();
        }
    }
}
