/*
 * Mirrors the workout text of the ride model's player into Text for display, updating it on the
 * main thread.
 */
using System;
using ReactiveUI;
using System.Reactive.Linq;
using ElneTia.Extensions;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideTextViewModel : ViewModel<RideModel>
    {
        #region Constructor / Destructor

        public RideTextViewModel(IAccessor accessor)
            : base(accessor)
        {
            // A null text event sets Text to null. DistinctUntilChanged skips repeats of the same
            // string, so the view is only notified when the text actually differs.
            this.WhenAnyObservable(vm => vm.Model.Player.WorkoutTextUpdated)
                .Select(t => t?.Text)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(t => Text = t)
                .RegisterWith(this);
        }

        #endregion Constructor / Destructor

        #region Events

        #endregion Events

        #region Properties

        public string Text
        {
            get => _text;
            private set => this.RaiseAndSetIfChanged(ref _text, value);
        }

        #endregion Properties

        #region Fields

        private string _text;

        #endregion Fields

        #region Methods / Functions

        #endregion Methods / Functions
    }
}
