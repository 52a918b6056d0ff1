/*
 * Summarizes the interval in progress, accepting every value from the model's
 * CurrentIntervalDataUpdated stream without filtering.
 */
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideCurrentIntervalSummaryViewModel : BaseIntervalSummaryViewModel
    {
        public RideCurrentIntervalSummaryViewModel(IAccessor accessor) : base(accessor, vm => vm.Model.CurrentIntervalDataUpdated, _ => true)
        {
        }
    }
}
