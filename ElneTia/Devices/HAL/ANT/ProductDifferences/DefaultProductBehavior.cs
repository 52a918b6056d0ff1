/*
 * Fallback product behavior that accepts any manufacturer and uses a 33% resistance test mode.
 * Calibration support is fixed when the instance is constructed.
 */
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class DefaultProductBehavior : IProductBehavior
    {
        private readonly bool _isCalibrationSupported;

        /// <summary>
        /// ProductBehaviors passes false for its shared Default instance and true when no brand
        /// handler matches a page.
        /// </summary>
        public DefaultProductBehavior(bool isCalibrationSupported)
        {
            _isCalibrationSupported = isCalibrationSupported;
        }

        public bool CanHandle(ManufacturerDataPageContent manufacturerData)
        {
            return true;
        }

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData)
        {
            return new ResistanceMode(0.33f);
        }

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power)
        {
            // For example, 4001 gives 0 and 4000 is kept. Null stays null.
            return power > 4000 ? 0 : power;
        }

        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            return _isCalibrationSupported;
        }
    }
}
