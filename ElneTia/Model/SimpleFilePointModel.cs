namespace ElneTia.Model
{
    /// <summary>
    /// A simple point of a workout file.
    /// </summary>
    public class SimpleFilePointModel
    {
        /// <summary>
        /// The value.
        /// </summary>
        public int V { get; set; }

        /// <summary>
        /// The tick.
        /// </summary>
        public int T { get; set; }
    }
}
