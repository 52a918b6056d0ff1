/*
 * Exposes a cached WorkoutModel's fields as read-only reactive properties for UI binding, and adds
 * a Save command that persists the model's member workout through a service taken from the
 * accessor. The constructor links each property to a WhenAnyValue chain rooted at Model, so values
 * refresh when Model is replaced or a watched member changes. IsTeam and ZonesFormatted are built
 * from Teams and Zones, so those two must be wired first. IsFavorite is the one property here with
 * a setter: it writes to Model, and the new value returns through its observable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Services;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class WorkoutItemViewModel : CachedItemViewModel<WorkoutModel>
    {
        /// <summary>
        /// Resolves services on demand for DoSave and for subclasses through GetDependency.
        /// </summary>
        private readonly IAccessor _accessor;

        /// <summary>
        /// Each helper is assigned through the out parameter of ToProperty in the constructor, so
        /// the matching property is readable only after construction.
        /// </summary>
        private readonly ObservableAsPropertyHelper<TimeSpan> _duration;
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<bool> _hasInstructions;
        private readonly ObservableAsPropertyHelper<bool> _hasPrescribedValues;
        private readonly ObservableAsPropertyHelper<double> _intensityFactor;
        private readonly ObservableAsPropertyHelper<string> _intensityFactorFormatted;
        private readonly ObservableAsPropertyHelper<bool> _isCustom;
        private readonly ObservableAsPropertyHelper<bool> _isFavorite;
        private readonly ObservableAsPropertyHelper<bool> _isVideo;
        private readonly ObservableAsPropertyHelper<int> _rideCount;
        private readonly ObservableAsPropertyHelper<List<string>> _teams;
        private readonly ObservableAsPropertyHelper<bool> _isTeam;
        private readonly ObservableAsPropertyHelper<int> _tss;
        private readonly ObservableAsPropertyHelper<string> _videoPublisherName;
        private readonly ObservableAsPropertyHelper<IFileId> _image;
        private readonly ObservableAsPropertyHelper<List<string>> _zones;
        private readonly ObservableAsPropertyHelper<string> _zonesFormatted;

        public WorkoutItemViewModel(IAccessor accessor)
        {
            // Failing here keeps a null accessor from surfacing later, when Save runs or a
            // dependency is requested.
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

            // DoSave takes no input, so the command's parameter type is Unit and the command does
            // no work beyond DoSave.
            Save = ReactiveCommand.CreateFromTask<Unit>(DoSave);

            // The expression is observed at each level, so Name emits again both when Model is
            // swapped and when Model.Name changes.
            this.WhenAnyValue(vm => vm.Model.Name).ToProperty(this, vm => vm.Name, out _name).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.Tss).ToProperty(this, vm => vm.Tss, out _tss).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.Duration).ToProperty(this, vm => vm.Duration, out _duration).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.HasInstructions).ToProperty(this, vm => vm.HasInstructions, out _hasInstructions).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.HasPrescribedValues).ToProperty(this, vm => vm.HasPrescribedValues, out _hasPrescribedValues).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.IntensityFactor).ToProperty(this, vm => vm.IntensityFactor, out _intensityFactor).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.IntensityFactorFormatted).ToProperty(this, vm => vm.IntensityFactorFormatted, out _intensityFactorFormatted).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.IsCustom).ToProperty(this, vm => vm.IsCustom, out _isCustom).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.IsFavorite).ToProperty(this, vm => vm.IsFavorite, out _isFavorite).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.IsVideo).ToProperty(this, vm => vm.IsVideo, out _isVideo).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.RideCount).ToProperty(this, vm => vm.RideCount, out _rideCount).RegisterWith(this);

            var tm = this.WhenAnyValue(vm => vm.Model.TeamMemberWorkoutModels);
            var cpy = this;
            // CombineLatest pairs the collection reference with its Changed notifications.
            // StartWith gives an initial tick so Teams gets a value before any change occurs. Each
            // tick rebuilds the list of team names, so members A and B give ["A", "B"].
            tm.CombineLatest(cpy.WhenAnyObservable(vm => vm.Model.TeamMemberWorkoutModels.Changed).Select(_ => Unit.Default).StartWith(Unit.Default), (x, _) => x.Select(m => m.TeamModel.Name).ToList())
                .ToProperty(this, vm => vm.Teams, out _teams)
                .RegisterWith(this);

            // True only when Teams is non-null and holds at least one name.
            this.WhenAnyValue(vm => vm.Teams, l => l != null && l.Any()).ToProperty(this, vm => vm.IsTeam, out _isTeam).RegisterWith(this);

            // The null-conditional gives a null name when the model has no video publisher.
            this.WhenAny(vm => vm.Model.VideoPublisher, p => p.GetValue()?.Name).ToProperty(this, vm => vm.VideoPublisherName, out _videoPublisherName).RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Zones).ToProperty(this, vm => vm.Zones, out _zones).RegisterWith(this);
            // A null Zones list joins as an empty string, and ["Z2", "Z3"] becomes "Z2, Z3".
            this.WhenAnyValue(vm => vm.Zones, l => string.Join(", ", l ?? new List<string>())).ToProperty(this, vm => vm.ZonesFormatted, out _zonesFormatted).RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Image).ToProperty(this, vm => vm.Image, out _image).RegisterWith(this);
        }

        public ReactiveCommand<Unit, Unit> Save { get; }

        /// <summary>
        /// The service call runs synchronously and is wrapped in an already completed task. Model
        /// must be set before Save executes.
        /// </summary>
        private Task<Unit> DoSave()
        {
            _accessor.Get<IMemberWorkoutModelService>().Save(Model.MemberWorkoutModel);
            return Task.FromResult(Unit.Default);
        }

        public TimeSpan Duration => _duration.Value;

        public string Name => _name.Value;

        public bool HasInstructions => _hasInstructions.Value;

        public bool HasPrescribedValues => _hasPrescribedValues.Value;

        public double IntensityFactor => _intensityFactor.Value;

        public string IntensityFactorFormatted => _intensityFactorFormatted.Value;

        public bool IsCustom => _isCustom.Value;

        public bool IsFavorite
        {
            get
            {
                return _isFavorite.Value;
            }
            set
            {
                Model.IsFavorite = value;
            }
        }

        public bool IsVideo => _isVideo.Value;

        public int RideCount => _rideCount.Value;

        public List<string> Teams => _teams.Value;

        public bool IsTeam => _isTeam.Value;

        public int Tss => _tss.Value;

        public string VideoPublisherName => _videoPublisherName.Value;

        public IFileId Image => _image.Value;

        public List<string> Zones => _zones.Value;

        public string ZonesFormatted => _zonesFormatted.Value;

        /// <summary>
        /// Lets derived view models resolve services from the same accessor this class uses.
        /// </summary>
        protected T GetDependency<T>() where T : class
        {
            return _accessor.Get<T>();
        }
    }
}
