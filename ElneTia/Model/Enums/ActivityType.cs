namespace ElneTia.Model.Enums
{
    /// <summary>
    /// Stored as a short. Other uses 9999 to match the mobile values, so it must keep that number.
    /// </summary>
    public enum ActivityType : short
    {
        Unknown = 0x0000,

        Outside = 0x0001,
        Run = 0x0002,
        Swim = 0x0003,
        CrossTraining = 0x0004,

        Other = 9999 //maintained to sync with mobile values
    }
}
