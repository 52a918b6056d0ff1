/*
 * Switches the plans region between a category's plan list and the specialties view. There is one
 * typed path for each, and a select method that forwards the caller's view model and model.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class PlanPhasesNavigation : NavigationModule<PlanPhasesViewModel>, IPlanPhasesNavigation
	{
		private readonly IPathInvokable<PlanPhasesViewModel, PlanCategoryPlansModel> _selectCategoryPath;
		private readonly IPathInvokable<PlanPhasesViewModel, PlanSpecialtiesModel> _selectSpecialtiesPath;

		public PlanPhasesNavigation(IAccessor accessor) : base(accessor)
		{
			_selectCategoryPath = As<PlanCategoryPlansModel>()
				.Show<PlanCategoryPlansViewModel>()
				.In(RegionNames.Plans)
				.WithModel(m => m);

			_selectSpecialtiesPath = As<PlanSpecialtiesModel>()
				.Show<PlanSpecialtiesViewModel>()
				.In(RegionNames.Plans)
				.WithModel(m => m);
		}

		public Task SelectCategoryAsync(PlanPhasesViewModel viewModel, PlanCategoryPlansModel model)
		{
			// A null model skips navigation and returns an already completed Task from
			// FromResult(false). Callers can still await it, and nothing is shown.
			// SelectSpecialtiesAsync below follows the same rule.
			if (model == null)
			{
				return Task.FromResult(false);
			}
			return _selectCategoryPath.Invoke(viewModel, model);
		}

		public Task SelectSpecialtiesAsync(PlanPhasesViewModel viewModel, PlanSpecialtiesModel model)
		{
			if (model == null)
			{
				return Task.FromResult(false);
			}
			return _selectSpecialtiesPath.Invoke(viewModel, model);
		}
	}
}
