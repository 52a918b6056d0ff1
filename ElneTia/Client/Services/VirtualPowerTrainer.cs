/*
 * Takes a fixed snapshot of a domain Trainer's id, description and four coefficients, and presents
 * it through the ITrainer interface that the virtual power device uses.
 */
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Client.Services
{
    public class VirtualPowerTrainer : ITrainer
    {
        /// <summary>
        /// Values are copied once here, so later edits to the source Trainer are not seen; a null
        /// trainer throws NullReferenceException.
        /// </summary>
        public VirtualPowerTrainer(Trainer trainer)
        {
            Id = trainer.Id;
            Description = trainer.Description;
            CoefficentA = trainer.CoefficentA;
            CoefficentB = trainer.CoefficentB;
            CoefficentC = trainer.CoefficentC;
            CoefficentD = trainer.CoefficentD;
        }

        public int Id { get; }

        public string Description { get; }

        public double CoefficentA { get; }

        public double CoefficentB { get; }

        public double CoefficentC { get; }

        public double CoefficentD { get; }
    }
}
