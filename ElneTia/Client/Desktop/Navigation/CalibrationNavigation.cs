/*
 * Sends a finished spindown run to one of two notification views: the constructor builds a success
 * path and a failure path once, and CompleteAsync picks one by its flag and returns that path's
 * task.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class CalibrationNavigation : NavigationModule<SpindownViewModel>
    {
        private readonly IPathInvokable<SpindownViewModel, SpindownResultModel> _failurePath;
        private readonly IPathInvokable<SpindownViewModel, SpindownResultModel> _successPath;

        public CalibrationNavigation(IAccessor accessor) : base(accessor)
        {
            // WithModel(m => m) is an identity mapping, so the result model is passed on as it is.
            _successPath = As<SpindownResultModel>().Show<CalibrationSuccessViewModel>()
                .In(RegionNames.Notification).WithModel(m => m);
            _failurePath = As<SpindownResultModel>().Show<CalibrationFailureViewModel>()
                .In(RegionNames.Notification).WithModel(m => m);
        }

        public Task CompleteAsync(SpindownViewModel viewModel, SpindownResultModel model, bool success)
        {
            return (success ? _successPath : _failurePath).Invoke(viewModel, model);
        }
    }
}
