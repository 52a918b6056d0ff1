namespace ElneTia.Devices.Studio
{
    /// <summary>
    /// ElneTia NetworkType values are kept in sync with LibArrowheadRecorder's NetworkTypeValues.
    /// </summary>
    public enum NetworkType: byte
    {
        /// <summary>
        /// Byte values are written to recordings, so they must match LibArrowheadRecorder and never
        /// change.
        /// </summary>
        Ant             = 0,
        CoreBluetooth   = 1,
        Bluegiga        = 2,
        Windows10       = 3,
        Android         = 4,
    }
}
