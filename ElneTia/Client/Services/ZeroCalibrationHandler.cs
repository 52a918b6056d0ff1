/*
 * Saves each finished zero calibration as a Calibration row. Subscribe links a device's
 * ZeroCalibrationCompleted stream to OnCalibrationComplete. That method logs the device id, finds
 * the device's saved record, builds a row from the result's offset and auto-zero status, and
 * commits it.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services
{
    [Preserve(AllMembers = true)]
    public class ZeroCalibrationHandler : CalibrationHandler<IZeroCalibratable, IZeroCalibrationResult>
    {
        public ZeroCalibrationHandler(IAccessor accessor, Interfaces.IDevicePersistence devicePersistence) : base(accessor, devicePersistence)
        {
        }

        protected override System.IDisposable Subscribe(IZeroCalibratable calibratable)
        {
            return calibratable.ZeroCalibrationCompleted.Subscribe(result => OnCalibrationComplete(calibratable, result));
        }

        protected override void OnCalibrationComplete(IZeroCalibratable spindownCalibratable, IZeroCalibrationResult result)
        {
            TrackingLastFileLogger.Log("Saving calibration result for " + spindownCalibratable.Id, GetType().Name);

            // This throws InvalidOperationException when there is no member, so the result is
            // dropped.
            var savedDevice = GetSavedDevice(spindownCalibratable);

            UnitOfWork.Create<Calibration>(calibration =>
            {
                calibration.DeviceId = savedDevice.Id;
                calibration.MemberId = savedDevice.MemberId;
                // No Time or Temperature is set here. Only the offset and the status come from the
                // result, and Updated records the UTC save time.
                calibration.Offset = result.Offset;
                // The status enum is cast to a byte to fit the stored column.
                calibration.AutoZeroStatus = (byte)result.AutoZeroStatus;
                calibration.Updated = System.DateTime.UtcNow;
            });

            // Each result is committed on its own, so every calibration is stored as it completes.
            UnitOfWork.Commit();
        }
    }
}
