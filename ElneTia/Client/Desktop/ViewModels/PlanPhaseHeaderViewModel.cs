/*
 * A typed view model for a plan category display model that adds nothing to the base class.
 */
using ElneTia.Client.Desktop.Models;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanPhaseHeaderViewModel : ViewModel<PlanCategoryDesktopDisplayModel>
    {
        public PlanPhaseHeaderViewModel(IAccessor accessor) : base(accessor)
        {

        }
    }
}
