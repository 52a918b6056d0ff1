namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Declared in ElneTia.Client.Interfaces, not in the Devices namespace its folder suggests.
    /// Error is the default value (0).
    /// </summary>
    public enum ReportSeverity
    {
        Error,
        Warning,
        Critical,
        High,
        Low,
        Info
    }
}
