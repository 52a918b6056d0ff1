using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class EliteProductBehavior : IProductBehavior
    {
        public bool CanHandle(ManufacturerDataPageContent manufacturerData)
        {
            return manufacturerData?.ManufacturerId == 86;
        }

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData)
        {
            // Model number 20 gets 0.1 resistance, and every other Elite model gets 0.33.
            return manufacturerData.ModelNumber == 20
                ? new ResistanceMode(0.1f)
                : // Elite Qubo Power Fyte 1 trainer requires a lower value
                  new ResistanceMode(0.33f); // Most Elite trainers were around 33% resistance
        }

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power)
        {
            return power > 4000 ? 0 : power;
        }

        // There are two models as of Oct 5, 2018 - Elite 19 and Elite 20
        // These transmit subpage data, so we can use this to distinguish model.
        // These models do NOT use calibration.
        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            // Only model number 17 reports calibration support. Every other model, including 19
            // and 20, returns false.
            return manufacturerData.ModelNumber == 17;
        }
    }
}
