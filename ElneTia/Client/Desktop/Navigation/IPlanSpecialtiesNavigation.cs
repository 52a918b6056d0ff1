/*
 * Navigation module for the plan specialties view, adding an asynchronous step that selects a
 * category plans model.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IPlanSpecialtiesNavigation : INavigationModule<PlanSpecialtiesViewModel> {
        Task SelectAsync(PlanSpecialtiesViewModel viewModel, PlanCategoryPlansModel model);
    }
}
