/*
 * Product behavior for manufacturer id 67. It uses a 20% resistance test mode and reports
 * calibration as unsupported.
 */
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class BkoolProductBehavior : IProductBehavior
    {
        public bool CanHandle(ManufacturerDataPageContent manufacturerData) => manufacturerData?.ManufacturerId == 67;

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData) => new ResistanceMode(0.2f);

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power)
        {
            // Readings above 4000 W become 0. A null power stays null, because the lifted
            // comparison with null is false.
            return power > 4000 ? 0 : power;
        }

        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            return false;
        }
    }
}
