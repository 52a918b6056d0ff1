/*
 * Copies every watch flag and the throttle value from another WatchArgs onto this instance, one
 * property at a time.
 */
namespace ElneTia.Devices.Commands
{
    public class AllDevicesWatchArgs : WatchArgs
    {
        public void Set(WatchArgs args)
        {
            Speed = args.Speed;
            Cadence = args.Cadence;
            HeartRate = args.HeartRate;
            Power = args.Power;
            Throttle = args.Throttle;
            CyclingDynamics = args.CyclingDynamics;
        }
    }
}
