/*
 * Contract to check for an unfinished ride and to reset the session.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IUnfinishedRideService
    {
        void CheckForUnfinishedRide();
        void ResetSession();
    }
}
