/*
 * Outgoing command that switches to calibration mode; ToString yields "-setModeCalib".
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class SetCalibrationMode
    {
        public override string ToString()
        {
            return $"-setModeCalib";
        }
    }
}
