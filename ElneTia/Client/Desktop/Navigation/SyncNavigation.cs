/*
 * Dismissing the sync screen shows CalendarViewModel in the Main region, reusing an existing one.
 * Each time the path builds its model, the calendar is given a new empty object. DismissAsync runs
 * the path with Unit, since it takes no input.
 */
using System.Reactive;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.ViewModels;

namespace ElneTia.Client.Desktop.Navigation
{
    public class SyncNavigation : NavigationModule<SyncViewModel>
    {
        private readonly IPathInvokable<SyncViewModel, Unit> _dismissPath;

        public SyncNavigation(ElneTia.Interfaces.IAccessor accessor) : base(accessor)
        {
            _dismissPath = As()
                .Show<CalendarViewModel>()
                    .In(RegionNames.Main)
                    .ReuseIfExists()
                .WithModel(() => new object());
        }

        public Task DismissAsync(SyncViewModel viewModel) => _dismissPath.Invoke(viewModel, Unit.Default);
    }
}
