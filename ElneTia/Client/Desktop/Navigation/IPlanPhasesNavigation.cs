/*
 * Navigation module for the plan phases view, with asynchronous selection of either a category's
 * plans model or the specialties model.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation {
    public interface IPlanPhasesNavigation : INavigationModule<PlanPhasesViewModel> {
        Task SelectCategoryAsync(PlanPhasesViewModel viewModel, PlanCategoryPlansModel model);

        Task SelectSpecialtiesAsync(PlanPhasesViewModel viewModel, PlanSpecialtiesModel model);
    }
}
