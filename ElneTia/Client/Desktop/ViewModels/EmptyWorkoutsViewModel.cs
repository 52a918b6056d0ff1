/*
 * Gives the empty-workouts view one command that clears the filter model of the shared workout
 * cache, which drops the filters and search term that emptied the list. The command finishes at
 * once and always returns true.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class EmptyWorkoutsViewModel : ViewModel<object>
    {
        private readonly IFilteredModelCache<WorkoutModel, WorkoutFilterModel> _workoutModelCache;

        public EmptyWorkoutsViewModel(IAccessor accessor, IFilteredModelCache<WorkoutModel, WorkoutFilterModel> workoutModelCache) : base(accessor)
        {
            _workoutModelCache = workoutModelCache ?? throw new ArgumentNullException(nameof(workoutModelCache));
            // The command has no canExecute condition, so it stays enabled even when nothing is
            // filtered.
            ClearFiltersAndSearch = ReactiveCommand.CreateFromTask(DoClearFiltersAndSearch);
        }

        public ReactiveCommand<Unit, bool> ClearFiltersAndSearch { get; }

        private Task<bool> DoClearFiltersAndSearch()
        {
            _workoutModelCache.FilterModel.Clear();
            return Task.FromResult(true);
        }
    }
}
