namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Interface to manage providing and displaying release notes.
    /// </summary>
    public interface IReleaseNotesService
    {
        /// <summary>
        /// Returns the release notes text to show the user.
        /// </summary>
        string GetReleaseNotes();
        /// <summary>
        /// True when the release notes should be shown now.
        /// </summary>
        bool ShouldShowReleaseNotes();
    }
}
