/*
 * Shows a category's plans in the plans region when a specialty is picked. SelectAsync passes the
 * PlanCategoryPlansModel straight through as the target's model via the identity factory m => m.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class PlanSpecialtiesNavigation : NavigationModule<PlanSpecialtiesViewModel>, IPlanSpecialtiesNavigation
	{
		private readonly IPathInvokable<PlanSpecialtiesViewModel, PlanCategoryPlansModel> _selectPath;

		public PlanSpecialtiesNavigation(IAccessor accessor) : base(accessor)
		{
			_selectPath = As<PlanCategoryPlansModel>()
				.Show<PlanCategoryPlansViewModel>()
				.In(RegionNames.Plans)
				.WithModel(m => m);
		}

		public Task SelectAsync(PlanSpecialtiesViewModel viewModel, PlanCategoryPlansModel model)
		{
			return _selectPath.Invoke(viewModel, model);
		}
	}
}
