/*
 * Persists a device model's calibration result through a single save call.
 */
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Services {
    public interface IDeviceModelService {
        void SaveCalibrationResult(DeviceModel model);
    }
}
