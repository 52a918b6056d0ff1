/*
 * Holds the shell window's state flags and commands and routes app-level events to shell
 * navigation. The closing command pushes whether the current ride's player has started into a
 * subject; a true value, unless the ride is already closing, makes navigation end the ride on the
 * UI thread. The constructor starts two background tasks that each wait ten seconds: one asks the
 * update service and shows an update notice if one exists, the other starts mirroring network
 * connectivity into IsInternetUnavailable. FTP notices are marshalled onto the UI thread and
 * skipped while the ride is closing, and the fade commands finish only when IsVisible changes to
 * the matching value.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using Unit=System.Reactive.Unit;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class ShellViewModel : ViewModel<object>, IPresentModel<FtpRecommendationModel>, IPresentModel<FtpIsInvalidModel>
    {
        /// <summary>
        /// Quiet period before a fade command completes: a matching IsVisible change must not be
        /// followed by another matching change within 10 ms.
        /// </summary>
        private static readonly TimeSpan FadeCompletionThrottle = TimeSpan.FromMilliseconds(10);

        private bool _isMinimal;
        private bool _isUpdateAvailable;
        private bool _isInternetUnavailable;
        private bool _isTransitioning;
        private AppState _appState;
        private ShellNavigation _navigation;
        /// <summary>
        /// A hot subject: only subscribers present when a value is pushed see it, and it carries
        /// false as well as true, so outside subscribers must filter as the constructor does.
        /// </summary>
        private readonly Subject<bool> _handleAppClosing = new Subject<bool>();
        private IRideModelCache _rideModelCache;
        /// <summary>
        /// Close permission and visibility start true; the other flags start false.
        /// </summary>
        private bool _isCloseAllowed = true;
        private bool _isVisible = true;

        public ShellViewModel(IAccessor accessor) : base(accessor)
        {
            FadeIn = ReactiveCommand.CreateFromTask(DoFadeIn);

            FadeOut = ReactiveCommand.CreateFromTask(DoFadeOut);

            ShowIntervalSummary = ReactiveCommand.CreateFromTask(DoShowIntervalSummary);

            HideIntervalSummary = ReactiveCommand.CreateFromTask(DoHideIntervalSummary);

            // The 500 ms span is passed to DisablingCommand as a plain millisecond count.
            HandleAppClosingCommand = DisablingCommand.CreateFromTask(_ => DoHandleAppClosing(), null,
                                                                        (int)TimeSpan
                                                                            .FromMilliseconds(500)
                                                                            .TotalMilliseconds);

            RestartApp = ReactiveCommand.CreateFromTask(DoRestart);

            // Only a started player leads anywhere; a false value, including the no-ride case, is
            // dropped here.
            HandleAppClosing.Where(isRideStarted => isRideStarted)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(async _ =>
                                       {
                                           // A ride that is already closing is not ended a second
                                           // time.
                                           if (!(RideModelCache.Current?.IsClosing ?? false))
                                           {
                                               await Navigation.EndRideAsync(this);
                                           }

                                           return;
                                       });

            // Both tasks are started without being awaited so the constructor returns at once;
            // each begins with its own ten-second delay.
            CheckForUpdates().DoNotAwait();

            SubscribeToInternetConnection().DoNotAwait();
        }

        private async Task CheckForUpdates()
        {
            await Task.Delay(10_000);
            // IsUpdateAvailable is set before the notice is scheduled and stays false when the
            // check reports no update.
            IsUpdateAvailable = await this.GetDependency<IAppUpdateService>().CheckForUpdates();
            if (IsUpdateAvailable)
            {
                // The notice offers the restart that launches the installer; shown on the UI
                // thread like the other notices.
                RxApp.MainThreadScheduler.Schedule(() => Navigation.UpdateAvailableAsync(this));
            }
        }

        private async Task SubscribeToInternetConnection()
        {
            await Task.Delay(10_000);
            // Subscription starts only after the delay, so IsInternetUnavailable keeps its false
            // default until the first value arrives; the flag is the inverse of the connected
            // state.
            NetworkConnectivityService.IsConnectedChanged
                                      .ObserveOn(RxApp.MainThreadScheduler)
                                      .Subscribe(x =>
                                                 {
                                                     IsInternetUnavailable = !x;
                                                 });
        }

        public ReactiveCommand<Unit, Unit> FadeIn { get; }
        public ReactiveCommand<Unit, Unit> FadeOut { get; }
        public ReactiveCommand<Unit, Unit> ShowIntervalSummary { get; }
        public ReactiveCommand<Unit, Unit> HideIntervalSummary { get; }
        public ReactiveCommand<object, Unit> HandleAppClosingCommand { get; }
        /// <summary>
        /// Exposes the subject as a plain observable so outside code can listen but cannot push
        /// values.
        /// </summary>
        public IObservable<bool> HandleAppClosing => _handleAppClosing;
        public ReactiveCommand<Unit, bool> RestartApp { get; }

        public bool IsCloseAllowed
        {
            get => _isCloseAllowed;
            set => this.RaiseAndSetIfChanged(ref _isCloseAllowed, value);
        }

        public bool IsMinimal
        {
            get => _isMinimal;
            set => this.RaiseAndSetIfChanged(ref _isMinimal, value);
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            private set => this.RaiseAndSetIfChanged(ref _isUpdateAvailable, value);
        }

        public bool IsInternetUnavailable
        {
            get => _isInternetUnavailable;
            private set => this.RaiseAndSetIfChanged(ref _isInternetUnavailable, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _isVisible, value);
            }
        }

        public bool IsTransitioning
        {
            get => _isTransitioning;
            set => this.RaiseAndSetIfChanged(ref _isTransitioning, value);
        }

        public AppState AppState
        {
            get => _appState;
            set => this.RaiseAndSetIfChanged(ref _appState, value);
        }

        /// <summary>
        /// Both dependencies are resolved on first access and then cached in their fields.
        /// </summary>
        public ShellNavigation Navigation => _navigation ?? (_navigation = this.GetDependency<ShellNavigation>());

        public IRideModelCache RideModelCache =>
            _rideModelCache ?? (_rideModelCache = this.GetDependency<IRideModelCache>());

        private Task DoHandleAppClosing()
        {
            // With no current ride the pushed value is false; the completed task lets the command
            // finish right away.
            _handleAppClosing.OnNext(RideModelCache.Current?.Player.IsStarted ?? false);
            return Task.FromResult(0);
        }

        private Task<bool> DoRestart()
        {
            this.GetDependency<IAppUpdateService>().RestartApp();
            return Task.FromResult(true);
        }

        void IPresentModel<FtpRecommendationModel>.Show(FtpRecommendationModel model)
        {
            // The already completed Task.Delay(0), turned into an observable and moved to the main
            // scheduler, defers the work onto the UI thread, so Show returns before any navigation
            // and may be called from any thread.
            Task.Delay(0)
                .ToObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                           {
                               using (EnterExitLoggingUtil.LogEnterAndExit(this, "Show FtpRecommendationModel"))
                               {
                                   if (!(RideModelCache.Current?.IsClosing ?? false))
                                   {
                                       Navigation.RecommendFtpValueAsync(this, model);
                                   }
                                   else
                                   {
                                       TrackingLastFileLogger.Log("Navigation.RecommendFtpValueAsync skipped because RideModelCache.Current?.IsClosing",
                                                                 GetType().Name,
                                                                 indexWithLogEntries: true);
                                       // Even when skipped, the recommendation is finished as
                                       // declined with its UpdatedFtp, so the model still gets an
                                       // outcome; the invalid-FTP path below only logs.
                                       model.FinishFtpRecommendation(accepted: false, model.UpdatedFtp);
                                   }
                               }
                           });
        }

        void IPresentModel<FtpIsInvalidModel>.Show(FtpIsInvalidModel model)
        {
            Task.Delay(0)
                .ToObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                           {
                               using (EnterExitLoggingUtil.LogEnterAndExit(this, "Show FtpIsInvalidModel"))
                               {
                                   if (!(RideModelCache.Current?.IsClosing ?? false))
                                   {
                                       Navigation.FtpIsInvalidAsync(this, model);
                                   }
                                   else
                                   {
                                       TrackingLastFileLogger.Log("Navigation.FtpIsInvalidModel skipped because RideModelCache.Current?.IsClosing",
                                                                 GetType().Name);
                                   }
                               }
                           });
        }

        private async Task<Unit> DoFadeIn()
        {
            // ObservableForProperty reports only changes made after subscription, so if IsVisible
            // is already true this waits for it to go false and back to true; FirstAsync ends the
            // wait after one throttled value.
            await this.ObservableForProperty(vm => vm.IsVisible)
                            .Where(x => x.GetValue())
                            .Throttle(FadeCompletionThrottle)
                            .FirstAsync();

            return Unit.Default;
        }

        private async Task<Unit> DoFadeOut()
        {
            // Mirror of DoFadeIn: completes once IsVisible has changed to false and the throttle
            // period has passed without another such change.
            await this.ObservableForProperty(vm => vm.IsVisible)
                            .Where(x => !x.GetValue())
                            .Throttle(FadeCompletionThrottle)
                            .FirstAsync();

            return Unit.Default;
        }

        /// <summary>
        /// Both interval summary commands complete immediately and change no state; running the
        /// command is their only effect.
        /// </summary>
        private Task DoHideIntervalSummary()
        {
            return Task.FromResult(true);
        }

        private Task DoShowIntervalSummary()
        {
            return Task.FromResult(true);
        }
    }
}
