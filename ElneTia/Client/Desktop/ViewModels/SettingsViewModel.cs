/*
 * Presents the editable member settings to a view: each read-only mirror follows a field of
 * Current, the editable member taken from Model, and each setter writes straight back into
 * Current. Two derived flags enable controls: the text-sound toggle follows whether workout text
 * is shown, and the volume selector combines that toggle with the sound flags. Save and Cancel
 * hand Current to the member model service to save or reset it, and deactivating the view after
 * construction also saves. Dependencies are resolved lazily on first use and cached.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using Unit=System.Reactive.Unit;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class SettingsViewModel : ViewModel<MemberModelCache>
    {
        /// <summary>
        /// Set as the constructor's last step, so OnIsActiveChanged ignores any call that arrives
        /// while the object is still being built.
        /// </summary>
        private readonly bool _isInitialized;
        /// <summary>
        /// Tracks Model.Editable; the other mirrors read through Current as a property chain, so
        /// replacing the member republishes all of them.
        /// </summary>
        private readonly ObservableAsPropertyHelper<MemberModel> _current;
        private readonly ObservableAsPropertyHelper<double> _intervalBeepVolume;
        private readonly ObservableAsPropertyHelper<bool> _isCadenceTriggeringPermitted;
        private readonly ObservableAsPropertyHelper<bool> _isIntervalSoundEnabled;
        private readonly ObservableAsPropertyHelper<bool> _isWorkoutTextShown;
        private readonly ObservableAsPropertyHelper<bool> _isWorkoutTextSoundEnabled;
        private readonly ObservableAsPropertyHelper<bool> _isWorkoutTextSoundToggleEnabled;
        private readonly ObservableAsPropertyHelper<bool> _isWorkoutSoundVolumeSelectorEnabled;
        private readonly ObservableAsPropertyHelper<int> _powerSmoothingPeriod;
        private IMemberModelService _modelService;
        private ISystemInfoProvider _systemInfoProvider;

        public SettingsViewModel(IAccessor accessor) : base(accessor)
        {
            // Both commands go through HandleEdit, whose result is the flag passed in: Cancel
            // yields false after a reset and Save yields true after a save.
            Cancel = ReactiveCommand.CreateFromTask(_ => HandleEdit(false));
            Save = ReactiveCommand.CreateFromTask(_ => HandleEdit(true));

            _current = this.WhenAnyValue(vm => vm.Model.Editable)
                .ToProperty(this, vm => vm.Current, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            // Until Current supplies values, mirrors start at their given initial values: 0 for
            // volume and smoothing, true for interval sound, and false for booleans given none.
            _intervalBeepVolume = this.WhenAnyValue(vm => vm.Current.IntervalBeepVolume)
                .ToProperty(this, vm => vm.IntervalBeepVolume, initialValue: 0, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            _isCadenceTriggeringPermitted = this.WhenAnyValue(vm => vm.Current.IsCadenceTriggeringPermitted)
                .ToProperty(this, vm => vm.IsCadenceTriggeringPermitted, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            _isIntervalSoundEnabled = this.WhenAnyValue(vm => vm.Current.IsIntervalSoundEnabled)
                .ToProperty(this, vm => vm.IsIntervalSoundEnabled, true, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            // The model stores negative flags (hidden, muted); these two mirrors invert them so
            // the view binds to positive ones, and their setters invert back.
            _isWorkoutTextShown = this.WhenAnyValue(vm => vm.Current.IsWorkoutTextHidden, (isHidden) => !isHidden)
                .ToProperty(this, vm => vm.IsWorkoutTextShown, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            _isWorkoutTextSoundEnabled = this.WhenAnyValue(vm => vm.Current.IsWorkoutTextSoundMuted, (isMuted) => !isMuted)
                .ToProperty(this, vm => vm.IsWorkoutTextSoundEnabled, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            _powerSmoothingPeriod = this.WhenAnyValue(vm => vm.Current.PowerSmoothingPeriod)
                .ToProperty(this, vm => vm.PowerSmoothingPeriod, initialValue: 0, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            _isWorkoutTextSoundToggleEnabled = this.WhenAnyValue(vm => vm.IsWorkoutTextShown)
                .ToProperty(this, vm => vm.IsWorkoutTextSoundToggleEnabled, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

            // && binds tighter than ||, so interval sound alone enables the selector; with it off,
            // text must be shown and text sound on. Example: text hidden and interval off gives
            // false; text hidden and interval on gives true.
            _isWorkoutSoundVolumeSelectorEnabled = this.WhenAnyValue(vm => vm.IsWorkoutTextSoundToggleEnabled,
                                                                     vm => vm.IsWorkoutTextSoundEnabled,
                                                                     vm => vm.IsIntervalSoundEnabled,
                                                                     (isWorkoutTextSoundToggleEnabled, isWorkoutTextSoundEnabled, isIntervalSoundEnabled) =>
                                                                         isWorkoutTextSoundToggleEnabled && isWorkoutTextSoundEnabled || isIntervalSoundEnabled)
                .ToProperty(this, vm => vm.IsWorkoutSoundVolumeSelectorEnabled, scheduler: RxApp.MainThreadScheduler)
                .RegisterWith(this);

          

            // Reading Version here resolves the system info dependency during construction rather
            // than on first use.
            Version = SystemInfoProvider.DisplayableVersion;
            _isInitialized = true;

          
        }



        public MemberModel Current => _current.Value;

        public int IntervalBeepVolume
        {
            // The model holds 0 to 1 and the view 0 to 100; the read is rounded to the nearest
            // integer, and setting 45 stores 0.45.
            get => (int)Math.Round(_intervalBeepVolume.Value * 100d);
            // Dividing by 100d keeps the division in floating point; an integer divisor would turn
            // every value below 100 into 0.
            set => Current.IntervalBeepVolume = value / 100d;
        }

        public bool IsCadenceTriggeringPermitted
        {
            get => _isCadenceTriggeringPermitted.Value;
            // Each setter needs Current to be non-null; the getter returns the mirrored model
            // value, not the value just written.
            set => Current.IsCadenceTriggeringPermitted = value;
        }

        public bool IsIntervalSoundEnabled
        {
            get => _isIntervalSoundEnabled.Value;
            set => Current.IsIntervalSoundEnabled = value;
        }

        public bool IsWorkoutTextShown
        {
            get => _isWorkoutTextShown.Value;
            set => Current.IsWorkoutTextHidden = !value;
        }

        public bool IsWorkoutTextSoundEnabled
        {
            get => _isWorkoutTextSoundEnabled.Value;
            set => Current.IsWorkoutTextSoundMuted = !value;
        }

        public bool IsWorkoutTextSoundToggleEnabled => _isWorkoutTextSoundToggleEnabled.Value;

        public bool IsWorkoutSoundVolumeSelectorEnabled => _isWorkoutSoundVolumeSelectorEnabled.Value;

        public int PowerSmoothingPeriod
        {
            get => _powerSmoothingPeriod.Value;
            set => Current.PowerSmoothingPeriod = value;
        }

        public string Version { get; private set; }
        public ReactiveCommand<Unit, bool> Cancel { get; }
        public ReactiveCommand<Unit, bool> Save { get; }

        public IMemberModelService ModelService =>
            _modelService ?? (_modelService = this.GetDependency<IMemberModelService>());

        public ISystemInfoProvider SystemInfoProvider =>
            _systemInfoProvider ?? (_systemInfoProvider = this.GetDependency<ISystemInfoProvider>());

        /// <summary>
        /// Runs synchronously and wraps its flag in a completed task, so a command finishes as soon
        /// as the service call returns.
        /// </summary>
        private Task<bool> HandleEdit(bool save)
        {
            if (save)
            {
                ModelService.Save(Current);
            }
            else
            {
                ModelService.Reset(Current);
            }

            return Task.FromResult(save);
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            // Leaving the view saves pending edits like the Save command; nothing happens on
            // activation, before construction ends, or without an editable member.
            if (_isInitialized && !IsActive && Current != null)
            {
                HandleEdit(save: true);
            }
        }
    }
}
