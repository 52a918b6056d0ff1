/*
 * Exposes one cached workout record model to the desktop UI as a set of read-only reactive
 * properties, each backed by an ObservableAsPropertyHelper fed from a WhenAnyValue pipeline on
 * Model, so a view bound here updates whenever the model's values change. Speed and distance are
 * turned into strings in the current member's unit system, intensity factors are formatted to two
 * decimals, and the image prefers the outside image. Services come from the IAccessor given to the
 * constructor, which wires every pipeline before creating the commands. The Ride and
 * ShowCareerNotes commands hand this view model to the navigation service, while ViewOnline and
 * Download open URLs for the underlying workout record.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using IMessageBus = ElneTia.Client.Interfaces.IMessageBus;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class WorkoutRecordItemViewModel : CachedItemViewModel<WorkoutRecordModel>, IWorkoutRecordViewModel
    {
        /// <summary>
        /// Kept after construction so GetDependency can resolve further services later.
        /// </summary>
        readonly IAccessor _accessor;
        readonly IUrlService _urlService;
        readonly WorkoutRecordNavigation<WorkoutRecordItemViewModel> _navigation;

        public ElneTia.Client.Interfaces.IMemberService MemberService { get; }

        readonly ObservableAsPropertyHelper<DateTime> _dateTime;
        readonly ObservableAsPropertyHelper<string> _name;
        readonly ObservableAsPropertyHelper<bool> _hasNotes;
        readonly ObservableAsPropertyHelper<bool> _hasPrescribedValues;
        readonly ObservableAsPropertyHelper<string> _notes;
        readonly ObservableAsPropertyHelper<IFileId> _image;
        readonly ObservableAsPropertyHelper<bool> _hasInstructions;
        readonly ObservableAsPropertyHelper<bool> _isCustom;
        readonly ObservableAsPropertyHelper<bool> _isOutside;
        readonly ObservableAsPropertyHelper<bool> _isVideo;
        readonly ObservableAsPropertyHelper<TimeSpan?> _duration;
        readonly ObservableAsPropertyHelper<double?> _distance;
        readonly ObservableAsPropertyHelper<string> _distanceFormatted;
        readonly ObservableAsPropertyHelper<int?> _normalizedPower;
        readonly ObservableAsPropertyHelper<List<string>> _teams;
        readonly ObservableAsPropertyHelper<double?> _averageSpeed;
        readonly ObservableAsPropertyHelper<string> _averageSpeedFormatted;
        readonly ObservableAsPropertyHelper<double?> _tss;
        readonly ObservableAsPropertyHelper<double?> _prescribedTss;
        readonly ObservableAsPropertyHelper<string> _videoPublisherName;
        readonly ObservableAsPropertyHelper<double?> _intensityFactor;
        readonly ObservableAsPropertyHelper<double?> _prescribedIntensityFactor;
        readonly ObservableAsPropertyHelper<string> _intensityFactorFormatted;
        readonly ObservableAsPropertyHelper<string> _prescribedIntensityFactorFormatted;
        readonly ObservableAsPropertyHelper<double?> _kj;
        readonly ObservableAsPropertyHelper<double?> _prescribedKj;
        readonly ObservableAsPropertyHelper<int> _ftp;

        public ReactiveCommand<Unit, bool> Download { get; }
        public ReactiveCommand<Unit, bool> ViewOnline { get; }
        public ReactiveCommand<object, Unit> ShowCareerNotes { get; }

        /// <summary>
        /// Wiring order matters: the formatted intensity factor pipelines read this view model's
        /// own IntensityFactor properties, so their helpers must be created after _intensityFactor
        /// and _prescribedIntensityFactor.
        /// </summary>
        public WorkoutRecordItemViewModel(IAccessor accessor)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

            _urlService = accessor.Get<IUrlService>();
            _navigation = accessor.Get<WorkoutRecordNavigation<WorkoutRecordItemViewModel>>();
            MemberService = accessor.Get<ElneTia.Client.Interfaces.IMemberService>();

            // Captured once, so the unit conversions and suffixes below use this member object
            // even if MemberService later points at another member.
            var currentMember = MemberService.CurrentMember;

            // The value is converted, then formatted to one decimal, and the suffix follows
            // IsMetric; a converted 27.46 gives "27.5 kph", and a null speed gives only " kph",
            // because a null interpolates as empty text.
            string FormattedAverageSpeed(double? speed)
            {
                var d = currentMember.ConvertNullableSpeed(speed);
                return $"{(d.HasValue ? d.Value.ToString("F1") : null)}{(currentMember.IsMetric ? " kph" : " mph")}";
            }

            // Same pattern as the speed formatter, with km or miles as the suffix; a converted
            // 40.04 for a non-metric member gives "40.0 miles".
            string FormattedDistance(double? distance)
            {
                var d = currentMember.ConvertNullableDistance(distance);
                return $"{(d.HasValue ? d.Value.ToString("F1") : null)}{(currentMember.IsMetric ? " km" : " miles")}";
            }

            // An image change for the same workout record raises PropertyChanged for Image on the
            // UI thread, so bindings read Image again even when Model.Image itself has not
            // changed. If Model is null, only events whose Item is null pass the filter.
            accessor.Get<IMessageBus>()
                    .OfType<ImageChangedEvent<WorkoutRecord>>()
                    .Where(x => x.Item == Model?.WorkoutRecord)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => { this.RaisePropertyChanged(nameof(Image)); })
                    .RegisterWith(this);

            // The raw speed and the formatted speed are two separate pipelines from the same model
            // property.
            _averageSpeed = this.WhenAnyValue(vm => vm.Model.AverageSpeed)
                                .ToProperty(this, vm => vm.AverageSpeed)
                                .RegisterWith(this);

            _averageSpeedFormatted = this.WhenAnyValue(vm => vm.Model.AverageSpeed)
                                         .Select(FormattedAverageSpeed)
                                         .ToProperty(this, vm => vm.AverageSpeedFormatted, default(string))
                                         .RegisterWith(this);

            // The model's DateTime is converted with ToLocalTime before it reaches the view, so a
            // UTC value shows as local time.
            _dateTime = this.WhenAnyValue(vm => vm.Model.DateTime, x => x.ToLocalTime())
                            .ToProperty(this, vm => vm.DateTime)
                            .RegisterWith(this);

            _distance = this.WhenAnyValue(vm => vm.Model.Distance)
                            .ToProperty(this, vm => vm.Distance)
                            .RegisterWith(this);

            _distanceFormatted = this.WhenAnyValue(vm => vm.Model.Distance)
                                     .Select(FormattedDistance)
                                     .ToProperty(this, vm => vm.DistanceFormatted)
                                     .RegisterWith(this);

            _duration = this.WhenAnyValue(vm => vm.Model.Duration)
                            .ToProperty(this, vm => vm.Duration)
                            .RegisterWith(this);

            _name = this.WhenAnyValue(vm => vm.Model.Name)
                        .ToProperty(this, vm => vm.Name)
                        .RegisterWith(this);

            _notes = this.WhenAnyValue(vm => vm.Model.Notes)
                         .ToProperty(this, vm => vm.Notes)
                         .RegisterWith(this);

            _hasNotes = this.WhenAnyValue(vm => vm.Model.HasNotes)
                            .ToProperty(this, vm => vm.HasNotes)
                            .RegisterWith(this);

            _hasPrescribedValues = this.WhenAnyValue(vm => vm.Model.HasPrescribedValues)
                                       .ToProperty(this, vm => vm.HasPrescribedValues)
                                       .RegisterWith(this);

            // OutsideImage takes priority, and Image is used only when OutsideImage is null.
            // Changes are marshalled to the main thread before the choice is made.
            _image = this.WhenAnyValue(vm => vm.Model.Image, vm => vm.Model.OutsideImage)
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Select(x => x.Item2 ?? x.Item1)
                         .ToProperty(this, vm => vm.Image)
                         .RegisterWith(this);

            _hasInstructions = this.WhenAnyValue(vm => vm.Model.HasInstructions)
                                   .ToProperty(this, vm => vm.HasInstructions)
                                   .RegisterWith(this);

            _isCustom = this.WhenAnyValue(vm => vm.Model.IsCustom)
                            .ToProperty(this, vm => vm.IsCustom)
                            .RegisterWith(this);

            _isOutside = this.WhenAnyValue(vm => vm.Model.IsOutside)
                             .ToProperty(this, vm => vm.IsOutside)
                             .RegisterWith(this);

            _isVideo = this.WhenAnyValue(vm => vm.Model.IsVideo)
                           .ToProperty(this, vm => vm.IsVideo)
                           .RegisterWith(this);

            _normalizedPower = this.WhenAnyValue(vm => vm.Model.NormalizedPower)
                                   .ToProperty(this, vm => vm.NormalizedPower)
                                   .RegisterWith(this);

            // Each emission builds a new list of team names, one per TeamMemberWorkoutModels
            // entry, in that collection's order.
            _teams = this.WhenAnyValue(vm => vm.Model.TeamMemberWorkoutModels)
                         .Select(x => x.Select(m => m.TeamModel.Name)
                                       .ToList())
                         .ToProperty(this, vm => vm.Teams, default(List<string>))
                         .RegisterWith(this);

            _tss = this.WhenAnyValue(vm => vm.Model.Tss)
                       .ToProperty(this, vm => vm.Tss)
                       .RegisterWith(this);

            _prescribedTss = this.WhenAnyValue(vm => vm.Model.PrescribedTss)
                                 .ToProperty(this, vm => vm.PrescribedTss)
                                 .RegisterWith(this);

            // A null publisher gives a null name and does not throw.
            _videoPublisherName = this.WhenAnyValue(vm => vm.Model.VideoPublisher)
                                      .Select(x => x?.Name)
                                      .ToProperty(this, vm => vm.VideoPublisherName)
                                      .RegisterWith(this);

            _intensityFactor = this.WhenAnyValue(vm => vm.Model.IntensityFactor)
                                   .ToProperty(this, vm => vm.IntensityFactor)
                                   .RegisterWith(this);

            _prescribedIntensityFactor = this.WhenAnyValue(vm => vm.Model.PrescribedIntensityFactor)
                                             .ToProperty(this, vm => vm.PrescribedIntensityFactor)
                                             .RegisterWith(this);

            _kj = this.WhenAnyValue(vm => vm.Model.Kj)
                      .ToProperty(this, vm => vm.Kj)
                      .RegisterWith(this);

            _prescribedKj = this.WhenAnyValue(vm => vm.Model.PrescribedKj)
                                .ToProperty(this, vm => vm.PrescribedKj)
                                .RegisterWith(this);

            // Ftp takes whatever FtpFor.ViewModelPropertyConsumedByXaml() returns for the current
            // FtpFor value.
            _ftp = this.WhenAnyValue(vm => vm.Model.FtpFor, ftpFor => ftpFor.ViewModelPropertyConsumedByXaml())
                       .ToProperty(this, vm => vm.Ftp)
                       .RegisterWith(this);

            // Formats to two decimals, so 0.857 becomes "0.86", and null shows as "---".
            _intensityFactorFormatted = this.WhenAnyValue(vm => vm.IntensityFactor, x => x?.ToString("F2") ?? "---")
                .ToProperty(this, vm => vm.IntensityFactorFormatted)
                .RegisterWith(this);

            _prescribedIntensityFactorFormatted = this.WhenAnyValue(vm => vm.PrescribedIntensityFactor, x => x?.ToString("F2") ?? "---")
                .ToProperty(this, vm => vm.PrescribedIntensityFactorFormatted)
                .RegisterWith(this);

            // Ride can run only while IsOutside is false, and DoRide repeats that check against
            // the model.
            Ride = DisablingCommand.CreateFromTask(_ => DoRide(), this.WhenAnyValue(vm => vm.IsOutside).Select(x => !x));
            // ViewOnline and Download finish at once, and their bool result is always true.
            ViewOnline = ReactiveCommand.CreateFromTask(DoViewOnline);
            Download = ReactiveCommand.CreateFromTask(DoDownload);
            ShowCareerNotes = DisablingCommand.CreateFromTask(_ => _navigation.ShowCareerNotesAsync(this));
        }

        /// <summary>
        /// Needs Model to be set, since Model.WorkoutRecord is read directly.
        /// </summary>
        private Task<bool> DoDownload()
        {
            _urlService.OpenRideFileDownload(Model.WorkoutRecord);
            return Task.FromResult(true);
        }

        async Task DoRide()
        {
            // Navigation happens only when the workout file is valid and the ride is not outside;
            // in any other case, including a null Model, the command does nothing.
            if (Model is { WorkoutFileIsValid: true, IsOutside: false })
            {
                await _navigation.RideAsync(this);
            }
        }

        /// <summary>
        /// Like DoDownload, this reads Model.WorkoutRecord directly, so it needs Model to be set.
        /// </summary>
        private Task<bool> DoViewOnline()
        {
            _urlService.OpenRide(Model.WorkoutRecord);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Resolves from the accessor the constructor received, with no caching here.
        /// </summary>
        protected T GetDependency<T>() where T : class
        {
            return _accessor.Get<T>();
        }

        /// <summary>
        /// Each getter returns the last value its pipeline produced, and a pipeline that has not
        /// produced a value yet returns the type's default.
        /// </summary>
        public DateTime DateTime => _dateTime.Value;
        public string Name => _name.Value;
        public bool HasNotes => _hasNotes.Value;
        public bool HasPrescribedValues => _hasPrescribedValues.Value;
        public string Notes => _notes.Value;
        public IFileId Image => _image.Value;
        public bool HasInstructions => _hasInstructions.Value;
        public bool IsCustom => _isCustom.Value;
        public bool IsOutside => _isOutside.Value;
        public bool IsVideo => _isVideo.Value;
        public TimeSpan? Duration => _duration.Value;
        public double? Distance => _distance.Value;
        public string DistanceFormatted => _distanceFormatted.Value;
        public int? NormalizedPower => _normalizedPower.Value;
        /// <summary>
        /// Assigned once in the constructor; it is a get-only auto-property like the other
        /// commands.
        /// </summary>
        public ReactiveCommand<object, Unit> Ride { get; }
        public List<string> Teams => _teams.Value;
        public double? AverageSpeed => _averageSpeed.Value;
        public string AverageSpeedFormatted => _averageSpeedFormatted.Value;
        public double? Tss => _tss.Value;
        public double? PrescribedTss => _prescribedTss.Value;
        public string VideoPublisherName => _videoPublisherName.Value;
        public double? IntensityFactor => _intensityFactor.Value;
        public double? PrescribedIntensityFactor => _prescribedIntensityFactor.Value;
        public string IntensityFactorFormatted => _intensityFactorFormatted.Value;
        public string PrescribedIntensityFactorFormatted => _prescribedIntensityFactorFormatted.Value;
        public double? Kj => _kj.Value;
        public double? PrescribedKj => _prescribedKj.Value;
        public int Ftp => _ftp.Value;
    }
}
