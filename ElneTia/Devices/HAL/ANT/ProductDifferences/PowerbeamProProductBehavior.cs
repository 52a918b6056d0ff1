/*
 * Product behavior for manufacturer id 9. It zeroes power readings above 4000 W and supports
 * calibration for every model except Magnus.
 */
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class PowerbeamProProductBehavior : IProductBehavior
    {
        /// <summary>
        /// Model numbers that need special handling. Magnus is 328.
        /// </summary>
        public enum Models
        {
            Magnus = 328
        }

        public bool CanHandle(ManufacturerDataPageContent manufacturerData) => manufacturerData?.ManufacturerId == 9;

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData) => new ResistanceMode(0.33f);

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power)
        {
            return power > 4000 ? 0 : power;
        }

        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            // Will transmit calibration messages, but will never respond to a request for calibration. 
            if (manufacturerData.ModelNumber == (int)Models.Magnus)
                return false;

            // Any other model number, including unknown ones, reports calibration as supported.
            return true;
        }
    }
}
