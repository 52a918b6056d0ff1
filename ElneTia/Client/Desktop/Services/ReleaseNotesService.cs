using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// The notes of this release; the tree ships none, so there is nothing to show.
    /// </summary>
    public class ReleaseNotesService : IReleaseNotesService
    {
        public string GetReleaseNotes() => string.Empty;

        public bool ShouldShowReleaseNotes() => !string.IsNullOrEmpty(GetReleaseNotes());
    }
}
