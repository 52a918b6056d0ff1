/*
 * Reports fixed power values for the desktop: no battery or power source is present, and charge
 * always reads 100 percent.
 */
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    public class BatteryService : IBatteryService
    {
        public int? RemainingChargePercent => 100;

        public BatteryStatus Status => BatteryStatus.NotPresent;

        public PowerSource PowerSource => PowerSource.NotPresent;
    }
}
