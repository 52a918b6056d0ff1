/*
 * Wraps a Team with bindable name, description and privacy and two derived lists. The first holds
 * team-member workouts whose Team equals this team. The second holds filtered workouts whose Id
 * matches any of those WorkoutIds. WorkoutModels is rebuilt 0.2 s after filter changes settle and
 * re-filtered 5 ms after member-workout changes settle. WorkoutCount follows its Count, and
 * Refresh copies the scalar fields from the Team.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class TeamModel : ReactiveObject
    {
        private string _description;
        private string _name;
        private bool _isPrivate;
        private IReactiveDerivedList<WorkoutModel> _workoutModels;
        private readonly ObservableAsPropertyHelper<int> _workoutCount;
        public TeamModel(Team team, 
            IModelCache<TeamMemberWorkoutModel> teamMemberWorkoutModelCache, 
            IFilteredModelCache<WorkoutModel, WorkoutFilterModel> workoutModelCache)
        {
            if (team == null) throw new ArgumentNullException(nameof(team));
            Team = team;
            TeamMemberWorkoutModels = teamMemberWorkoutModelCache.Data.CreateDerivedCollection(m => m,
                m => m.Team == team);

            workoutModelCache.FilterModel.Changed.Throttle(TimeSpan.FromSeconds(.2)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(a =>
            {
                // The old derived list is disposed so it stops tracking the cache before its
                // replacement is assigned; the setter's change notification reaches WorkoutCount.
                WorkoutModels?.Dispose();
                WorkoutModels =
                    workoutModelCache.FilteredData.CreateDerivedCollection(m => m,
                        m => TeamMemberWorkoutModels.Any(x => x.WorkoutId == m.Id));
            });
            // Initial build; the subscription above only fires on later filter changes.
            WorkoutModels = workoutModelCache.FilteredData.CreateDerivedCollection(m => m,
                m => TeamMemberWorkoutModels.Any(x => x.WorkoutId == m.Id));

            // The workout filter reads TeamMemberWorkoutModels, which the derived workout list
            // does not watch, so a change there needs an explicit Reset to re-run the filter.
            TeamMemberWorkoutModels.Changed.Throttle(TimeSpan.FromMilliseconds(5)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(a =>
            {
                // WorkoutModels is read when the throttle fires, so this resets whichever list is
                // current, even after a rebuild.
                WorkoutModels.Reset();
            });

            // The property path follows both replacement of the list and its Count, so
            // WorkoutCount stays right across rebuilds.
            this.WhenAnyValue(m => m.WorkoutModels.Count).ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, m => m.WorkoutCount, out _workoutCount);

            // Later edits to Team show up only after another call to Refresh.
            Refresh();
        }

        public int Id => Team.Id;
        public string Description
        {
            get => _description;
            private set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public string Name
        {
            get => _name;
            private set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public bool IsPrivate
        {
            get => _isPrivate;
            private set => this.RaiseAndSetIfChanged(ref _isPrivate, value);
        }

        public Team Team { get; }

        public IReactiveDerivedList<TeamMemberWorkoutModel> TeamMemberWorkoutModels { get; }
        public IReactiveDerivedList<WorkoutModel> WorkoutModels
        {
            get => _workoutModels;
            private set => this.RaiseAndSetIfChanged(ref _workoutModels, value);
        }

        public int WorkoutCount => _workoutCount.Value;

        public void Refresh()
        {
            Name = Team.Name;
            Description = Team.Description;
            IsPrivate = Team.IsPrivate;
        }
    }
}
