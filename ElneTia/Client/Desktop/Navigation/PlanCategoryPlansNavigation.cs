/*
 * Opens a chosen plan in the modal region from a category's plan list. The constructor builds one
 * path typed on PlanModel, and SelectAsync hands the caller's view model and plan to it.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class PlanCategoryPlansNavigation : NavigationModule<PlanCategoryPlansViewModel>, IPlanCategoryPlansNavigation
	{
		private readonly IPathInvokable<PlanCategoryPlansViewModel, PlanModel> _selectPath;

		public PlanCategoryPlansNavigation(IAccessor accessor) : base(accessor)
		{
			_selectPath = As<PlanModel>()
				.Show<PlanViewModel>()
				.ByItself()
				.In(RegionNames.Modal)
				.WithModel(m => m);
		}

		public Task SelectAsync(PlanCategoryPlansViewModel viewModel, PlanModel model)
		{
			return _selectPath.Invoke(viewModel, model);
		}
	}
}
