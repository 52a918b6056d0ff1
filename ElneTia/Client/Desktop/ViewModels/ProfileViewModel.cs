/*
 * Edits the signed-in member's profile through an editable copy held in the model cache.
 * OnModelChanged copies the member's values into bindable properties, showing weight in the
 * member's units. FTP and weight setters flag invalid input, and switching the measuring system
 * converts the displayed weight. Save writes the values back, converting weight to kilograms, and
 * passes them to the member model service. LogOut first ends or closes any current ride.
 */
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Utilities;
using static ElneTia.Constants;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class ProfileViewModel : ViewModel<MemberModelCache>
    {
        /// <summary>
        /// Resolved on first use and then cached in this field.
        /// </summary>
        private IMemberModelService _modelService;

        public const string Imperial = "Imperial (lbs, mi)";
        public const string Metric = "Metric (kg, km)";

        private IFileId _avatar;
        private bool _ftpError;
        private bool _weightError;
        private string _name;
        private string _username;
        private string _weightUnits;
        private Gender _gender;
        private int _wheelCircumference;
        private int _ftp;
        private string _measuringSystem;
        private double _weight;

        public Gender[] Genders { get; } = EnumHelper.GetAll<Gender>();

        public string[] MeasuringSystems { get; } = new[] { Imperial, Metric };

        public IMemberModelService ModelService => _modelService ?? (_modelService = GetDependency<IMemberModelService>());

        public bool IsMetric { get; private set; }

        /// <summary>
        /// Logout is allowed only when there is no current ride with a player, including when the
        /// cache or ride is missing.
        /// </summary>
        public bool AllowLogout => GetDependency<IRideModelCache>()?.Current?.Player == null;

        public ReactiveCommand<Unit, Unit> LogOut { get; }
        public ReactiveCommand<object, Unit> ViewSubscriptionCommand { get; }

        public ReactiveCommand<Unit, Unit> Cancel { get; }
        public ReactiveCommand<Unit, Unit> Save { get; }

        public IFileId Avatar
        {
            get => _avatar;
            private set => this.RaiseAndSetIfChanged(ref _avatar, value);
        }

        public bool FtpError
        {
            get => _ftpError;
            private set => this.RaiseAndSetIfChanged(ref _ftpError, value);
        }

        public bool WeightError
        {
            get => _weightError;
            private set => this.RaiseAndSetIfChanged(ref _weightError, value);
        }

        public string Name
        {
            get => _name;
            private set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string Username
        {
            get => _username;
            private set => this.RaiseAndSetIfChanged(ref _username, value);
        }

        public string WeightUnits
        {
            get => _weightUnits;
            private set => this.RaiseAndSetIfChanged(ref _weightUnits, value);
        }

        public Gender Gender
        {
            get => _gender;
            set => this.RaiseAndSetIfChanged(ref _gender, value);
        }

        public int WheelCircumference
        {
            get => _wheelCircumference;
            set => this.RaiseAndSetIfChanged(ref _wheelCircumference, value);
        }

        public int Ftp
        {
            get => _ftp;
            set
            {
                this.RaiseAndSetIfChanged(ref _ftp, value);
                FtpError = !Calculations.IsFtpValid(value);
            }
        }

        public string MeasuringSystem
        {
            get => _measuringSystem;
            set
            {
                // RaiseAndSetIfChanged returns the new value, so isMetric is true only for the
                // exact Metric label.
                var isMetric = Metric == this.RaiseAndSetIfChanged(ref _measuringSystem, value);

                // Weight is converted only on an actual change of system, so reselecting the same
                // system leaves it alone.
                if (IsMetric != isMetric)
                {
                    IsMetric = isMetric;
                    WeightUnits = GetWeightUnits(isMetric);
                    // Converts the shown value between units, rounded to one decimal. For example,
                    // with 2.2 lbs per kg, 165 lbs would become 75.0 kg.
                    Weight = System.Math.Round(isMetric ? _weight / LbsPerKg : _weight * LbsPerKg, 1);
                }
            }
        }

        public double Weight
        {
            get => _weight;
            set
            {
                this.RaiseAndSetIfChanged(ref _weight, value);
                // Validated as a unit-free number, so the same check applies whether the value is
                // in kg or lbs.
                WeightError = !Calculations.IsUnitlessWeightValid(value);
            }
        }

        public ProfileViewModel(IAccessor accessor, IProfileNavigation navigation)
            : base(accessor)
        {
            LogOut = ReactiveCommand.CreateFromTask(async _ =>
            {
                var ride = accessor.Get<IRideModelCache>().Current;
                if (ride != null && !ride.IsClosing)
                {
                    // A started ride goes through the end-ride navigation and returns without
                    // logging out. An unstarted player is closed first and then logout follows.
                    if (ride.Player.IsStarted)
                    {
                        await navigation.EndRideAsync(this);
                        return;
                    }
                    else
                    {
                        await accessor.Get<IRideService>().CloseCurrentPlayer();
                    }
                }

                Accessor.Get<IMemberService>().Logout();
            });

            // Completes at once without saving, so edits stay only in this view model.
            Cancel = ReactiveCommand.CreateFromTask(_ => System.Threading.Tasks.Task.FromResult(Unit.Default));

            Save = ReactiveCommand.CreateFromTask(_ => SaveMember());

            ViewSubscriptionCommand = DisablingCommand.CreateFromTask(_ => navigation.ViewSubscriptionAsync(this));
        }

        private static string GetWeightUnits(bool isMetric) => isMetric ? "kg" : "lbs";

        private double ConvertWeightToKg(double value) => IsMetric ? value : value / LbsPerKg;

        private System.Threading.Tasks.Task SaveMember()
        {
            // Writes into the cache's editable copy. member.Member still holds the stored FTP,
            // which is why the comparison can log a change.
            var member = Model.Editable;
            if (Ftp != member.Member.Ftp)
            {
                LogWriter.WriteLine($"Saving new FTP: {Ftp}");
            }
            member.Ftp = Ftp;
            member.IsMale = Gender == Gender.Male;
            member.IsMetric = IsMetric;
            // Weight is kept in kilograms, so an imperial value is divided back by LbsPerKg.
            member.WeightKg = ConvertWeightToKg(Weight);
            member.WheelCircumference = WheelCircumference;
            
            return ModelService.Save(member);
        }

        protected override void OnModelChanged()
        {
            if (!ModelExists)
            {
                return;
            }

            var member = Model.Editable;
            // IsMetric is set before MeasuringSystem, so the MeasuringSystem setter sees no change
            // of system and skips its conversion. Weight is then set directly from the stored
            // kilograms.
            IsMetric = member.IsMetric;
            Name = $"{member.FirstName} {member.LastName}".Trim();
            Username = member.Username;
            Ftp = member.Ftp;
            Gender = member.IsMale ? Gender.Male : Gender.Female;
            MeasuringSystem = member.IsMetric ? Metric : Imperial;
            WeightUnits = GetWeightUnits(member.IsMetric);
            Weight = System.Math.Round(member.IsMetric ? member.WeightKg : member.WeightKg * LbsPerKg, 1);
            WheelCircumference = member.WheelCircumference;
            Avatar = member.Avatar;
        }
    }
}
