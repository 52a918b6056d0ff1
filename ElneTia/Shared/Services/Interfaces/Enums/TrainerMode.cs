/*
 * Lists trainer control modes; Ftp is 0 and so is the default.
 */
namespace ElneTia.Shared.Services.Interfaces.Enums
{
    public enum TrainerMode
    {
        Ftp,
        Erg,
        Resistance,
        Standard,
        Sim,
        SmartResistance,
    }
}
