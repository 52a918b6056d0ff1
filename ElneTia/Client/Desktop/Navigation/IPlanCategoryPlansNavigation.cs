/*
 * Navigation module for the plan category plans view, adding an asynchronous step that selects one
 * plan model.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IPlanCategoryPlansNavigation : INavigationModule<PlanCategoryPlansViewModel> {
        Task SelectAsync(PlanCategoryPlansViewModel viewModel, PlanModel model);
    }
}
