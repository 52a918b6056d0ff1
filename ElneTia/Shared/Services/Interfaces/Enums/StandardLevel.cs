/*
 * Levels None through Nine, whose integer values match the number, from 0 to 9.
 */
namespace ElneTia.Shared.Services.Interfaces.Enums
{
    public enum StandardLevel
    {
        None,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine
    }
}
