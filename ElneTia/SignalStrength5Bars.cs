/*
 * Five signal levels numbered 1 to 5; no member has value zero.
 */
namespace ElneTia
{
    public enum SignalStrength5Bars
    {
        High = 5,
        MediumHigh = 4,
        Medium = 3,
        MediumLow = 2,
        Low = 1,
    }
}
