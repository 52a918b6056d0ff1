namespace ElneTia.WellKnown
{
    /// <summary>
    /// Release channel used for creation of the <see cref="ReleaseVersionExtensionList"/>.
    /// </summary>
    /// <remarks>
    /// The other usage is to generate a release channel value used for in-app presentation of
    /// the version.
    /// </remarks>
    public static class ReleaseChannels
    {
        // Do not change these - they are keyed off in our release server.
        public const string DevelopmentDesktop = "Development";
        /// <summary>
        /// The desktop and mobile development channels use different strings, "Development" and
        /// "Dev", and they must not be merged.
        /// </summary>
        public const string DevelopmentMobile = "Dev";
        public const string Debug = "Debug";
        public const string Production = "Production";
        public const string Beta = "Beta";
        public const string Nightly = "Nightly";
        public const string Alpha = "Alpha";
        /// <summary>
        /// These string values are matched exactly by the release server, so changing any of them,
        /// even its letter case, would break that match.
        /// </summary>
        public const string OOB01 = "OOB01";
    }
}
