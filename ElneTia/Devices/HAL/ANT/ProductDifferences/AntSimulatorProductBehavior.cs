/*
 * Product behavior for manufacturer id 15. Unlike the 4000 W cutoff used by several brands, power
 * passes through unchanged, and calibration is always allowed.
 */
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class AntSimulatorProductBehavior : IProductBehavior
    {
        /// <summary>
        /// The null-conditional operator makes a null page return false instead of throwing.
        /// </summary>
        public bool CanHandle(ManufacturerDataPageContent manufacturerData) => manufacturerData?.ManufacturerId == 15;

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData) => new ResistanceMode(0.33f);

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power) => power;

        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            return true;
        }
    }
}
