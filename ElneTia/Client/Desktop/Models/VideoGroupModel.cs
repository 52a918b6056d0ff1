/*
 * Groups workouts by video publisher. It copies the publisher's id, name, description and logo,
 * and derives from the filtered workout cache the workouts whose VideoPublisher equals this
 * publisher. WorkoutCount tracks that list's size.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class VideoGroupModel : ReactiveObject
    {
        private int _workoutCount;

        public VideoGroupModel(VideoPublisher publisher, IFilteredModelCache<WorkoutModel, WorkoutFilterModel> modelCache)
        {
            if (publisher == null) throw new ArgumentNullException(nameof(publisher));
            if (modelCache == null) throw new ArgumentNullException(nameof(modelCache));

            // These values are copied once, so later changes to the publisher are not reflected.
            Publisher = publisher;
            Id = publisher.Id;
            Name = publisher.Name;
            Description = publisher.Description;
            Logo = publisher.Logo;

            WorkoutModels = modelCache.FilteredData.CreateDerivedCollection(m => m,
                m => m.VideoPublisher == publisher);
            // Count changes are applied on the main thread because WorkoutCount raises
            // property-change notifications.
            WorkoutModels.CountChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(count =>
            {
                WorkoutCount = count;
            });

            // Seeds the count, since CountChanged reports only later changes.
            WorkoutCount = WorkoutModels.Count;
        }

        public int Id { get; }
        public string Name { get; }
        public object Logo { get; }
        public string Description { get; }
        public VideoPublisher Publisher { get; }
        public IReactiveDerivedList<WorkoutModel> WorkoutModels { get; }

        /// <summary>
        /// The setter is public, but the next count change from the list overwrites any value set
        /// from outside.
        /// </summary>
        public int WorkoutCount
        {
            get => _workoutCount;
            set => this.RaiseAndSetIfChanged(ref _workoutCount, value);
        }
    }
}
