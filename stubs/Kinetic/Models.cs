// Stand-in for the Kinetic SDK's result types (namespace Kinetic.Models): the fields its callers
// read.
namespace Kinetic.Models
{
    public class InRidePowerData
    {
        public int power;
        public double speedKPH;
        public double cadenceRPM;
        public InRide.SensorState state;
        public double spindownTime;
        public InRide.SensorCalibrationResult calibrationResult;
    }

    public class SmartControlPowerData
    {
        public int power;
        public double speedKPH;
        public double cadenceRPM;
    }

    public class SmartControlConfigData
    {
        public SmartControl.CalibrationState calibrationState;
        public double spindownTime;
    }
}
