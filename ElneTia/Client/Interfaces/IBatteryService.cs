/*
 * Reads battery charge, status and power source; RemainingChargePercent is nullable, so callers
 * must handle an unknown charge.
 */
namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// https://developer.xamarin.com/api/type/Android.OS.BatteryManager/
    /// </summary>
    public interface IBatteryService
    {
        int? RemainingChargePercent { get; }
        BatteryStatus Status { get; }
        PowerSource PowerSource { get; }
    }
}
