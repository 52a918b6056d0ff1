/*
 * Ranks race priority numerically from None (0) through C, B up to A (3).
 */
namespace ElneTia.Model.Enums
{
    public enum RacePriority
    {
        None = 0,
        C = 1,
        B = 2,
        A = 3
    }
}
