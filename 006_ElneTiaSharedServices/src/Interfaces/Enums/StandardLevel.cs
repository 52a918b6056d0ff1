namespace ElneTia.Shared.Services.Interfaces.Enums
{
    public enum StandardLevel
    {
        /// <summary>
        /// None is zero and the default; the other names count up from One.
        /// </summary>
        None,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        // Other names of the levels above, as the device classes use them.
        Level0 = None, Level1 = One, Level3 = Three, Level9 = Nine,
        Warmup = One, _1C = One, Cruise = Four, FourPercent = Four, Medium = Five, High = Seven
    }
}
