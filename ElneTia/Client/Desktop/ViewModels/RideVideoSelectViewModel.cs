/*
 * Lets the user pick a local video file for a workout, skip the video, open a purchase link or
 * open video help. Choosing or skipping stores the path on the member workout model and saves it.
 * After the save it builds a ride model, in Video mode for a chosen file or Full mode when
 * skipped, and asks navigation to complete with it. Logo and workout name are taken from the
 * workout model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Linq;
using ReactiveUI;
using System.Threading.Tasks;
using ElneTia.Extensions;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideVideoSelectViewModel : ViewModel<RideVideoSelectModel>
    {
        #region Constructor / Destructor

        public RideVideoSelectViewModel(IAccessor accessor)
            : base(accessor)
        {
            // Close does no work itself and completes immediately with Unit.
            Close = ReactiveCommand.CreateFromObservable(() => Observable.Return(Unit.Default));
            VisitHelpCenter = ReactiveCommand.CreateFromObservable(() => DoVisitHelpCenter());

            // The command parameter is cast to string, so it must be a string or null. Skipping
            // reuses the same path with null.
            UpdateVideoPath = DisablingCommand.CreateFromTask(o => DoUpdateVideoPath((string) o));
            SkipVideo = DisablingCommand.CreateFromTask(_ => DoUpdateVideoPath(null));
            PurchaseVideo = ReactiveCommand.CreateFromObservable(() => DoPurchaseVideo());

            // The logo is null when the workout has no video publisher.
            this.WhenAnyValue(vm => vm.Model.WorkoutModel.VideoPublisher, publisher => publisher?.Logo)
                .ToProperty(this, vm => vm.VideoLogo, out _videoLogo)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.WorkoutModel.Name)
                .ToProperty(this, vm => vm.WorkoutName, out _workoutName)
                .RegisterWith(this);
        }

        #endregion Constructor / Destructor

        #region Events

        public ReactiveCommand<Unit, Unit> Close { get; }
        public ReactiveCommand<Unit, Unit> VisitHelpCenter { get; }
        public ReactiveCommand<Unit, Unit> PurchaseVideo { get; }
        public ReactiveCommand<object, Unit> SkipVideo { get; }
        public ReactiveCommand<object, Unit> UpdateVideoPath { get; }

        #endregion Events

        #region Properties

        public RideVideoSelectNavigation Navigation => _navigation ?? (_navigation = GetDependency<RideVideoSelectNavigation>());

        public RideModelCache RideModelCache => _rideModelCache ?? (_rideModelCache = GetDependency<RideModelCache>());

        public object VideoLogo => _videoLogo.Value;

        public string WorkoutName => _workoutName.Value;

        #endregion Properties

        #region Fields

        private RideVideoSelectNavigation _navigation;
        private RideModelCache _rideModelCache;

        private readonly ObservableAsPropertyHelper<object> _videoLogo;
        private readonly ObservableAsPropertyHelper<string> _workoutName;

        #endregion Fields

        #region Methods / Functions

        private Task DoUpdateVideoPath(string path)
        {
            Model.WorkoutModel.MemberWorkoutModel.VideoPath = path;

            var task = Accessor.Get<IMemberWorkoutModelService>().Save(Model.WorkoutModel.MemberWorkoutModel);

            var tcs = new TaskCompletionSource<bool>();

            // If saving fails the returned task completes without navigating, so the command is
            // enabled again.
            task.ToObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    RideModel m;
                    // Skipping always builds a fresh ride model in Full mode. Choosing a file
                    // reuses the cached current ride model if there is one, or else builds a new
                    // one, and sets Video mode.
                    if (path == null)
                    {
                        m = CreateRideModel();
                        m.Mode = RideViewMode.Full;
                    }
                    else
                    {
                        m = RideModelCache.Current ?? CreateRideModel();
                        m.Mode = RideViewMode.Video;
                    }

                    await Navigation.CompleteAsync(this, m);

                    // The returned task finishes only after navigation completes, so the disabling
                    // command stays disabled for the whole save and navigate sequence.
                    tcs.SetResult(true);
                }, _ => tcs.TrySetResult(false));

            return tcs.Task;
        }

        private IObservable<Unit> DoVisitHelpCenter()
        {
            GetDependency<IUrlService>().OpenVideoHelp();

            return Observable.Return(Unit.Default);
        }

        private IObservable<Unit> DoPurchaseVideo()
        {
            if (!string.IsNullOrEmpty(Model.WorkoutModel.VideoInstructionLink))
            {
                GetDependency<IUrlService>().Open(Model.WorkoutModel.VideoInstructionLink);
            }
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Takes the text after the last dot, lowercased, and checks it against the supported list,
        /// so "Ride.MP4" gives "mp4" and passes. A path with no dot is compared as a whole, so it
        /// passes only if it equals one of the entries.
        /// </summary>
        public bool IsValidFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            var extension = path
                .Split(new []{'.'})
                .LastOrDefault()
                ?.ToLowerInvariant();

            return extension != null && SupportedFileExtensions.Contains(extension);
        }

        /// <summary>
        /// A new array is built on every read.
        /// </summary>
        public string[] SupportedFileExtensions => new[] { "mp4", "m4v", "wmv" };

        /// <summary>
        /// Each call creates a new player from the model and lets the cache build the ride model
        /// for it.
        /// </summary>
        private RideModel CreateRideModel()
        {
            return RideModelCache.CreateFor(Model.CreatePlayer());
        }

        #endregion Methods / Functions
    }
}
