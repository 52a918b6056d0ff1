/*
 * Holds the no-power warning answer: null while unanswered, true when ignored, false when device
 * pairing was chosen.
 */
using ReactiveUI;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class NoPowerModel : ReactiveObject
	{
		private bool? _ignoreNoPowerWarning;

		public NoPowerModel()
		{
		}

		public bool? IgnoreNoPowerWarning
		{
			get => _ignoreNoPowerWarning;
			set => this.RaiseAndSetIfChanged(ref _ignoreNoPowerWarning, value);
		}
	}
}
