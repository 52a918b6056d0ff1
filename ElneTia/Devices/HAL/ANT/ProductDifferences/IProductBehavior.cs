/*
 * Per-product behavior keyed on manufacturer data: CanHandle reports whether it applies, and the
 * other methods take the same data to give a default test mode, map a nullable power reading and
 * report calibration support.
 */
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.HAL.ANT.Interfaces;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public interface IProductBehavior
    {
        bool CanHandle(ManufacturerDataPageContent manufacturerData);
        ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData);
        int? Power(ManufacturerDataPageContent manufacturerData, int? power);
        bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData);
    }
}
