/*
 * Power matching setting for a trainer: disabled, automatic or manual.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum PowerMatch
    {
        Disable,
        Auto,
        Manual
    }
}
