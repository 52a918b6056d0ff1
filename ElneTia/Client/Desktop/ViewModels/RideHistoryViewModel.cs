/*
 * Presents one workout record as a history row. Each displayed value is a read-only property fed
 * from the matching member of Model, so it follows whenever Model is replaced or reports a change
 * to that member. Ftp is converted from Model.FtpFor through ViewModelPropertyConsumedByXaml
 * rather than copied. Opening the ride goes through NavigateToRide, which hands this view model to
 * the navigation helper.
 */
using System;
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideHistoryViewModel : ViewModel<WorkoutRecordModel>, ITitled
    {
        private readonly ObservableAsPropertyHelper<DateTime> _dateTime;
        private readonly ObservableAsPropertyHelper<TimeSpan?> _duration;
        private readonly ObservableAsPropertyHelper<int> _ftp;
        private readonly ObservableAsPropertyHelper<double?> _kj;
        private RideHistoryNavigation _navigation;
        private readonly ObservableAsPropertyHelper<int?> _normalizedPower;
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<double?> _tss;

        public RideHistoryViewModel(IAccessor accessor) : base(accessor)
        {
            this.WhenAnyValue(vm => vm.Model.Name)
                .ToProperty(this, vm => vm.Name, out _name)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.DateTime)
                .ToProperty(this, vm => vm.DateTime, out _dateTime)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Tss)
                .ToProperty(this, vm => vm.Tss, out _tss)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.NormalizedPower)
                .ToProperty(this, vm => vm.NormalizedPower, out _normalizedPower)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Duration)
                .ToProperty(this, vm => vm.Duration, out _duration)
                .RegisterWith(this);

            // The selector runs on each emitted FtpFor value, so Ftp holds the converted int
            // rather than FtpFor itself.
            this.WhenAnyValue(vm => vm.Model.FtpFor, ftpFor => ftpFor.ViewModelPropertyConsumedByXaml())
                .ToProperty(this, vm => vm.Ftp, out _ftp)
                .RegisterWith(this); 
            
            this.WhenAnyValue(vm => vm.Model.Kj)
                .ToProperty(this, vm => vm.Kj, out _kj)
                .RegisterWith(this);

            // Navigation is read only when the command executes, so the dependency is resolved on
            // first execution and not during construction.
            NavigateToRide = DisablingCommand.CreateFromTask(_ => Navigation.NavigateToRideAsync(this));
        }

        public DateTime DateTime => _dateTime.Value;
        public TimeSpan? Duration => _duration.Value;
        public int Ftp => _ftp.Value;
        public double? Kj => _kj.Value;

        /// <summary>
        /// Resolved on first access through GetDependency and then cached in _navigation for later
        /// calls.
        /// </summary>
        public RideHistoryNavigation Navigation => _navigation ?? (_navigation = GetDependency<RideHistoryNavigation>());

        public int? NormalizedPower => _normalizedPower.Value;

        public string Name => _name.Value;

        public ReactiveCommand<object, Unit> NavigateToRide { get; }

        public double? Tss => _tss.Value;

        /// <summary>
        /// Fixed text, the same for every record.
        /// </summary>
        public string Title => "Ride History";
    }
}
