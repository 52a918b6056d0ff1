/*
 * Summarizes intervals published on the model's LastIntervalDataUpdated stream, passing only those
 * for which IsRelevantForLastIntervalSummary returns true.
 */
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Extensions;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideLastIntervalSummaryViewModel : BaseIntervalSummaryViewModel
    {
        public RideLastIntervalSummaryViewModel(IAccessor accessor) :
            base(accessor, vm => vm.Model.LastIntervalDataUpdated, i => i.IsRelevantForLastIntervalSummary())
        {
        }
    }
}
