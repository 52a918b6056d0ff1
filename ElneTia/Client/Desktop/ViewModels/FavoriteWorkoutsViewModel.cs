/*
 * Lists the favorite workouts. Once the cache reports it is loaded, the cache's filtered data is
 * wrapped in a derived collection that keeps only models with IsFavorite set, and that collection
 * is published as Items on the main thread. While the cache is not loaded, Items falls back to
 * WorkoutsViewModel.DefaultItems and IsLoading is true. WorkoutCount follows Items.Count. Select
 * hands the chosen workout to the tab navigation.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class FavoriteWorkoutsViewModel : ViewModel<object>, IWorkoutsViewModel
    {
        private IReactiveDerivedList<WorkoutModel> _derivedList;
        private bool _isLoading = true;
        private IWorkoutsTabNavigation<FavoriteWorkoutsViewModel> _navigation;
        private readonly ObservableAsPropertyHelper<int> _workoutCount;
        private IReadOnlyReactiveList<WorkoutModel> _items = WorkoutsViewModel.DefaultItems;

        public FavoriteWorkoutsViewModel(IAccessor accessor, IFilteredModelCache<WorkoutModel, WorkoutFilterModel> modelCache) : base(accessor)
        {
            if (modelCache == null)
            {
                throw new ArgumentNullException(nameof(modelCache));
            }

            // WorkoutCount is recomputed whenever Items is replaced or its Count changes.
            _workoutCount = this.WhenAnyValue(vm => vm.Items.Count).ToProperty(this, vm => vm.WorkoutCount).RegisterWith(this);
            Select = DisablingCommand.CreateFromTask(new Func<object, Task>(DoSelect), null, 500);

            modelCache.IsLoaded.Select(loaded =>
                      {
                          if (!loaded)
                          {
                              // A null result stands for "not loaded": Items then falls back to
                              // the default list and IsLoading becomes true.
                              return null;
                          }
                          return modelCache.FilteredData.CreateDerivedCollection(
                              m => m,
                              m => m.IsFavorite);
                      })
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(list =>
                      {
                          Items = list;
                          IsLoading = list == null;
                          // The old derived list is disposed only after Items points at its
                          // replacement, so the binding never holds a disposed list. Disposing it
                          // stops it from tracking the cache.
                          _derivedList?.Dispose();
                          _derivedList = list;
                      })
                      .RegisterWith(this);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        /// <summary>
        /// The navigation is resolved on first use and then cached in the field.
        /// </summary>
        public IWorkoutsTabNavigation<FavoriteWorkoutsViewModel> Navigation => _navigation ?? (_navigation = this.GetDependency<IWorkoutsTabNavigation<FavoriteWorkoutsViewModel>>());

        public ReactiveCommand<object, Unit> Select { get; }

        public string Title => "Favorites";

        public int WorkoutCount => _workoutCount.Value;

        public bool IsAllWorkoutListViewModel { get; }

        public IReadOnlyReactiveList<WorkoutModel> Items
        {
            get => _items;
            // A null value is replaced by the shared default list, so bindings and WorkoutCount
            // never see null.
            private set => this.RaiseAndSetIfChanged(ref _items, value ?? WorkoutsViewModel.DefaultItems);
        }

        /// <summary>
        /// The parameter must be a WorkoutModel, or the cast throws InvalidCastException.
        /// </summary>
        private Task DoSelect(object obj) => Navigation.SelectWorkout(this, (WorkoutModel)obj);
    }
}
