/*
 * Six CompuTrainer buttons, implicitly numbered zero to five in order.
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public enum CompuTrainerButton
    {
        F1,
        F2,
        F3,
        Reset,
        Plus,
        Minus
    }
}
