/*
 * Shows synchronization progress for the current member and lets the user dismiss the view once
 * sync has finished. Progress events from the message bus become a formatted status message. The
 * completion event sets IsComplete, which is the can-execute signal that enables Dismiss. Avatar
 * and Username follow the cached member model's current values. Every bus and model stream is
 * moved onto the main thread scheduler before it touches a bound property, and each subscription
 * is handed to RegisterWith on this view model.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class SyncViewModel : ViewModel<MemberModelCache>
    {
        private readonly ObservableAsPropertyHelper<IFileId> _avatar;
        private readonly ObservableAsPropertyHelper<string> _username;
        private bool _isComplete;
        private SyncNavigation _navigation;
        /// <summary>
        /// Shown until the first progress event replaces it.
        /// </summary>
        private string _progressMessage = "Connecting...";

        public SyncViewModel(IAccessor accessor) : base(accessor)
        {
            // Emits the current IsComplete value, so Dismiss stays disabled until the completion
            // event arrives.
            var showCommand = this.WhenAny(
                vm => vm.IsComplete,
                isComplete => isComplete.Value);

            // Dismiss asks the sync navigation to close this view model.
            Dismiss = DisablingCommand.CreateFromTask(
                _ => Navigation.DismissAsync(this),
                showCommand, 500);

            // Re-evaluates when Model, its Current member or the avatar changes.
            this.WhenAnyValue(vm => vm.Model.Current.Avatar)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.Avatar, out _avatar)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Current.Username)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.Username, out _username)
                .RegisterWith(this);

            Bus.OfType<SyncProgressEvent>()
               .Select(x => x.Item)
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe(OnSyncProgressed)
               .RegisterWith(this);

            Bus.OfType<SynchronizationCompletedEvent>()
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe(_ => IsComplete = true)
               .RegisterWith(this);
        }

        public IFileId Avatar
        {
            get
            {
                return _avatar.Value;
            }
        }

        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _isComplete, value);
            }
        }

        public ReactiveCommand<object, System.Reactive.Unit> Dismiss { get; }

        public SyncNavigation Navigation
        {
            get
            {
                // Resolved on first access and cached, so the dependency is not needed until
                // Dismiss runs or Navigation is read.
                return _navigation ?? (_navigation = GetDependency<SyncNavigation>());
            }
        }

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _progressMessage, value);
            }
        }

        public string Username
        {
            get
            {
                return _username.Value;
            }
        }

        protected void OnSyncProgressed(ProgressInfo info)
        {
            // P0 multiplies by 100 and shows a whole percentage, so Message "Downloading" with
            // Percentage 0.42 gives about "Downloading 42%". The exact spacing and symbol follow
            // the current culture.
            ProgressMessage = $"{info.Message} {info.Percentage:P0}";
            LogWriter.WriteLine(ProgressMessage);
        }
    }
}
