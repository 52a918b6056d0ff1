/*
 * Records the no-power choice on the model: choosing pairing stores false and ignoring stores
 * true.
 */
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class NoPowerViewModel : ViewModel<NoPowerModel>
	{
		public NoPowerViewModel(IAccessor accessor) : base(accessor)
		{
			GotoDevicePairing = ReactiveCommand.CreateFromTask(async _ => await SetModel(false));
			IgnoreNoPowerWarning = ReactiveCommand.CreateFromTask(async _ => await SetModel(true));
		}

		public ReactiveCommand<Unit, bool> GotoDevicePairing { get; }

		public ReactiveCommand<Unit, bool> IgnoreNoPowerWarning { get; }

		protected override void OnIsActiveChanged()
		{
			base.OnIsActiveChanged();
			// Deactivating without an answer counts as ignoring, so closing without a choice still
			// records a value. An explicit false from pairing is kept.
			if (!IsActive && Model != null && !Model.IgnoreNoPowerWarning.HasValue)
			{
				Model.IgnoreNoPowerWarning = true;
			}
		}

		public Task<bool> SetModel(bool ignore)
		{
			this.Model.IgnoreNoPowerWarning = ignore;

			return Task.FromResult(true);
		}
	}
}
