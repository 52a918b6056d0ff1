namespace ElneTia.Model
{
    /// <summary>
    /// The model sent *to* the server to represent an update to a workout's notes.
    /// </summary>
    public class NoteUpdateModel
    {
        /// <summary>
        /// The guid (as a string) of the workout we're updating
        /// </summary>
        public string WorkoutGuid { get; set; }

        /// <summary>
        /// The notes we are setting
        /// </summary>
        public string Notes { get; set; }
    }
}
