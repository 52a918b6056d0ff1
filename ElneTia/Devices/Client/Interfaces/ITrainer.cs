/*
 * Trainer description: an int id, a text description and four double coefficients, A to D.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface ITrainer
    {
        int Id { get; }

        string Description { get; }

        double CoefficentA { get; }

        double CoefficentB { get; }

        double CoefficentC { get; }

        double CoefficentD { get; }
    }
}
