/*
 * Charging states a battery can report, read through the Status property of IBatteryService.
 */
namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// https://developer.xamarin.com/api/type/Android.OS.BatteryStatus/
    /// </summary>
    public enum BatteryStatus
    {
        Charging,
        Discharging,
        Full,
        NotCharging,
        Unknown,
        NotPresent
    }
}
