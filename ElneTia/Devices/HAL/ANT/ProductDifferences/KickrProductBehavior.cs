/*
 * Product behavior for manufacturer id 32. It uses a 20% resistance test mode, always supports
 * calibration, and zeroes power above 4000 W.
 */
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class KickrProductBehavior : IProductBehavior
    {
        public bool CanHandle(ManufacturerDataPageContent manufacturerData) => manufacturerData?.ManufacturerId == 32;

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData) => new ResistanceMode(0.2f);

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power)
        {
            // A null power stays null, because the comparison with null is false.
            return power > 4000 ? 0 : power;
        }

        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            return true;
        }
    }
}
