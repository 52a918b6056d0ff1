/*
 * Keeps a search term and forwards it to the filtered workout cache's FilterModel.Term. Also
 * offers a command that maps a selected item to a WorkoutModel.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class VideoWorkoutItemsViewModel : ViewModel<IFilteredModelCache<WorkoutModel, WorkoutFilterModel>>
    {
        private readonly IFilteredModelCache<WorkoutModel, WorkoutFilterModel> _modelCache;
        private string _searchTerm;

        public VideoWorkoutItemsViewModel(IAccessor accessor, IFilteredModelCache<WorkoutModel,WorkoutFilterModel> modelCache) : base(accessor)
        {
            if (modelCache == null)
            {
                throw new ArgumentNullException(nameof(modelCache));
            }
            _modelCache = modelCache;
            // Because of the as cast, a parameter that is not a WorkoutModel gives a null result
            // rather than an exception.
            ShowWorkoutDetail = ReactiveCommand.CreateFromTask<object, WorkoutModel>(
                model => Task.FromResult(model as WorkoutModel));
            // Throttle forwards a term only after 0.2 seconds with no further edits, so typing
            // three letters quickly sets the filter once. ObserveOn then moves the write back to
            // the main thread, since Throttle emits off the UI thread.
            Register(this.ObservableForProperty(vm => vm.SearchTerm)
                .Throttle(TimeSpan.FromSeconds(.2))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => _modelCache.FilterModel.Term = x.Value));
        }

        public ReactiveCommand<object, WorkoutModel> ShowWorkoutDetail { get; }

        public string SearchTerm
        {
            get => _searchTerm;
            set => this.RaiseAndSetIfChanged(ref _searchTerm, value);
        }
    }
}
