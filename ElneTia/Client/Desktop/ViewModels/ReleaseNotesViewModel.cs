/*
 * Loads the release notes once, when the view model is built, from the release notes service and
 * exposes them as a read-only string.
 */
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class ReleaseNotesViewModel : ViewModel<object>
    {
        public ReleaseNotesViewModel(IAccessor accessor) : base(accessor)
        {
            ReleaseNotes = accessor.Get<IReleaseNotesService>().GetReleaseNotes();
        }

        public string ReleaseNotes { get; }
    }
}
