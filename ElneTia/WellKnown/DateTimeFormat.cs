namespace ElneTia.WellKnown
{
    /// <summary>
    /// Various date/time formats for use with <see cref="DateTime"/>'s <see cref="DateTime.ToString(string)"/>
    /// function.
    /// </summary>
    public static class DateTimeFormat
    {
        /// <summary>
        /// "a\\t" escapes both letters so that the literal word "at" appears between the date and
        /// the time.
        /// </summary>
        public static readonly string Long = "dddd, MMM dd, yyyy a\\t h:mm tt";
        public static readonly string Medium = "dddd, MMM dd, yyyy";
        public static readonly string Short = "MMM dd, yyyy";
        public static readonly string Tiny = "MMM dd, yy";
    }
}
