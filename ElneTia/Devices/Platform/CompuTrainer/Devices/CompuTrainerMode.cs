/*
 * CompuTrainer operating modes, given the distinct power-of-two values 1, 2 and 4.
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Devices
{
    public enum CompuTrainerMode
    {
        Erg = 1,
        Slope = 2,
        Calibration = 4
    }
}
