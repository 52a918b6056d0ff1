/*
 * Sends a chosen ride video on to the ride screen through one navigation path, built once in the
 * constructor and run by CompleteAsync. The path shows RideViewModel in the Ride region, passing
 * the given RideModel through as its model unchanged. Once there, the player is allowed to start
 * and to auto-start. After a one-second delay, the selection view model's Close command is
 * awaited.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Navigation
{
    public class RideVideoSelectNavigation : NavigationModule<ViewModels.RideVideoSelectViewModel>
    {
        private readonly IPathInvokable<ViewModels.RideVideoSelectViewModel, RideModel> _path;

        public RideVideoSelectNavigation(ElneTia.Interfaces.IAccessor accessor) : base(accessor)
        {
            _path = As<RideModel>()
                    .Show<ViewModels.RideViewModel>()
                        .In(RegionNames.Ride)
                    .ByItself()
                    .WithModel(m => m)
                    .OnNavigated((_, targetViewModel) =>
                    {
                        targetViewModel.Model.Player.AllowStart = targetViewModel.Model.Player.AllowAutoStart = true;
                    })
                    .Delay(TimeSpan.FromSeconds(1))
                    .OnNavigatedAwait(async (viewModel, a) => await viewModel.Close.Execute());
        }

        /// <summary>
        /// Null arguments throw before the path runs, so a null model never reaches the
        /// pass-through mapping.
        /// </summary>
        public Task CompleteAsync(ViewModels.RideVideoSelectViewModel viewModel, Models.RideModel model)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            if (model == null) throw new ArgumentNullException(nameof(model));

            return _path.Invoke(viewModel, model);
        }
    }
}
