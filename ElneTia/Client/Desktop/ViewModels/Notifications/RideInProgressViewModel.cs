/*
 * Offers to resume or start over a ride that is already in progress, delegating both to the
 * navigation service. It also exposes the model's workout and player factory. Close completes at
 * once and has no effect.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class RideInProgressViewModel : ViewModel<RideInProgressModel>
	{
		private RideInProgressNavigation _navigation;

		public RideInProgressViewModel(IAccessor accessor) : base(accessor)
		{
			Close = ReactiveCommand.CreateFromTask(_ => Task.FromResult(Unit.Default));

			var hasModel = this.WhenAny(vm => vm.Model, model => model != null);

			// Resume is given the has-model condition; StartNew is created without one.
			Resume = DisablingCommand.CreateFromTask(async _ => await Navigation.ResumeAsync(this), hasModel);
			StartNew = DisablingCommand.CreateFromTask(async _ => await Navigation.StartNewAsync(this));
		}

		public ReactiveCommand<Unit, Unit> Close { get; }

		public ReactiveCommand<object, Unit> Resume { get; }

		public ReactiveCommand<object, Unit> StartNew { get; }

		/// <summary>
		/// Navigation is resolved on first use and reused afterwards, rather than at construction.
		/// </summary>
		public RideInProgressNavigation Navigation => _navigation ?? (_navigation = GetDependency<RideInProgressNavigation>());

		public bool IsVideo => WorkoutModel.IsVideo;
		
		/// <summary>
		/// Both this property and IsVideo dereference Model, so a model must be set before they are
		/// read.
		/// </summary>
		public IWorkoutModel WorkoutModel => Model.WorkoutModel;

		public IWorkoutPlayer CreatePlayer()
		{
			return Model.CreatePlayer();
		}
	}
}
