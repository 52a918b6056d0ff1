/*
 * Calendar screen whose loading flag is the inverse of a workout-record cache's loaded state. It
 * also holds the items list view model, which is resolved from dependencies.
 */
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class WindowsCalendarViewModel : CalendarViewModel
    {
        private readonly ObservableAsPropertyHelper<bool> _isLoading;

        public WindowsCalendarViewModel(IAccessor accessor, ISynchronizationService synchronizationService, IUrlService urlService, IModelCache<WorkoutRecordModel> modelCache) : base(accessor, synchronizationService, urlService)
        {
            // The flag starts as true and is subscribed immediately, so IsLoading reads true until
            // the cache first reports that it is loaded.
            _isLoading = modelCache.IsLoaded
                .Select(x => !x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsLoading, true, false)
                .RegisterWith(this);

            // The items view model is registered with this instance through RegisterWith, the same
            // way as the subscriptions.
            ItemsViewModel = GetDependency<CalendarItemsViewModel>()
                .RegisterWith(this);
        }
        
        public override bool IsLoading => _isLoading.Value;

        public CalendarItemsViewModel ItemsViewModel { get; }
    }
}
