/*
 * Rider posture states, with transitional values between seated and standing.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum RiderPosition
    {
        Seated,
        TransitioningToSeated,
        Standing,
        TransitioningToStanding
    }
}
