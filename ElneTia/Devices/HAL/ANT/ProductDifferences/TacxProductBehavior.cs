/*
 * Product behavior for manufacturer id 89, driven by a table keyed on model number. Known models
 * supply their own test mode and calibration flag. Unknown models fall back to a 60% resistance
 * test mode with calibration supported. Power passes through with no cutoff.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    public class TacxProductBehavior : IProductBehavior
    {
        /// <summary>
        /// Must stay declared above _models. Static fields initialise in textual order, and Model
        /// defaults read this field while the table is built, so Neo 2 depends on it.
        /// </summary>
        private static readonly ITrainerMode DEFAULT_TEST_MODE = new ResistanceMode(0.6f);

        /// <summary>
        /// ToDictionary throws on a duplicate Number, so each model number may appear only once.
        /// </summary>
        private static readonly Dictionary<int, Model> _models = new[]
        {
            new Model {Number = 2180, Name = "Vortex", DefaultTestMode = new ResistanceMode(0.6f)}
          , new Model {Number = 2780, Name = "Bushido", DefaultTestMode = new ResistanceMode(0.15f)}
          , new Model {Number = 2800, Name = "Neo", DefaultTestMode = new ResistanceMode(0.15f), IsCalibrationSupported = false}
          , new Model {Number = 2850, Name = "Neo 2", IsCalibrationSupported              = false}
          , new Model {Number = 2900, Name = "Flux", DefaultTestMode = new ResistanceMode(0.2f)}
        }.ToDictionary(x => x.Number);

        public bool CanHandle(ManufacturerDataPageContent manufacturerData) =>
            manufacturerData?.ManufacturerId == 89;

        public ITrainerMode DefaultTestMode(ManufacturerDataPageContent manufacturerData)
        {
            if (!_models.TryGetValue(manufacturerData.ModelNumber, out var model))
                return DEFAULT_TEST_MODE;

            return model.DefaultTestMode;
        }

        public int? Power(ManufacturerDataPageContent manufacturerData, int? power)
        {
            return power;
        }

        public bool IsCalibrationSupported(ManufacturerDataPageContent manufacturerData)
        {
            if (!_models.TryGetValue(manufacturerData.ModelNumber, out var model))
                return true;

            return model.IsCalibrationSupported;
        }

        private class Model
        {
            public ITrainerMode DefaultTestMode { get; set; } = DEFAULT_TEST_MODE;

            public bool IsCalibrationSupported { get; set; } = true;

            public string Name { get; set; }

            public int Number { get; set; }
        }
    }
}
