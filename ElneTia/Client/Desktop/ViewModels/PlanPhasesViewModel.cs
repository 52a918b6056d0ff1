/*
 * Offers the plan phase menu. Three commands load the base, build or specialty model through the
 * plan service and pass it to the phase navigation, which picks a category or the specialties
 * screen. The navigation and service are resolved lazily and cached.
 */
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanPhasesViewModel : ViewModel<object>
    {
        private IPlanPhasesNavigation _navigation;
        private IPlanService _planService;

        public PlanPhasesViewModel(IAccessor accessor) : base(accessor)
        {
            NavigateToBasePhase = DisablingCommand.CreateFromTask(_ =>
            {
                // The using block is disposed as soon as the task is returned. The watch therefore
                // times the model lookup and the start of navigation, not its completion.
                using (Profiler.Watch("Open Base Phase"))
                {
                    return Navigation.SelectCategoryAsync(this, PlanService.GetBasePhaseModel());
                }
            });
            NavigateToBuildPhase = DisablingCommand.CreateFromTask(_ => Navigation.SelectCategoryAsync(this, PlanService.GetBuildPhaseModel()));
            NavigateToSpecialtyPhase = DisablingCommand.CreateFromTask(_ => Navigation.SelectSpecialtiesAsync(this, PlanService.GetSpecialtiesModel()));
        }

        public ReactiveCommand<object, Unit> NavigateToBasePhase { get; }
        public ReactiveCommand<object, Unit> NavigateToBuildPhase { get; }
        public ReactiveCommand<object, Unit> NavigateToSpecialtyPhase { get; }

        /// <summary>
        /// Both dependencies are resolved on first use, which is the first command execution, and
        /// then reused.
        /// </summary>
        public IPlanPhasesNavigation Navigation => _navigation ?? (_navigation = GetDependency<IPlanPhasesNavigation>());

        public IPlanService PlanService => _planService ?? (_planService = GetDependency<IPlanService>());
    }
}
