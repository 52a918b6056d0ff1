/*
 * Gives an int offset from watts, target watts and target percent; Reset is also declared.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public interface IPowerMatchHelper
    {
        int GetOffset(int watts, int targetWatts, double targetPercent);

        void Reset();
    }
}
