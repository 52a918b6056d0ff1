/*
 * Callback taking one object state, the same shape as System.Threading.TimerCallback but a
 * separate, unconvertible type.
 */
namespace ElneTia.Devices
{
    public delegate void TimerCallback(object state);
}
