/*
 * Drives the login screen. The username and password are written into a LoginModel and read back
 * through property helpers that watch that model. The Login command is built with a flag that is
 * true only while both values are non-blank. A login attempt first clears the three message flags.
 * It then either handles one literal username locally or authenticates through MemberService, and
 * maps the result to navigation or to exactly one flag. Network status is mirrored into
 * HasInternetConnection on the main thread, and the four link commands open web pages through a
 * lazily resolved IUrlService.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class LoginViewModel : ViewModel<LoginModel>
    {
        private bool _alreadySynchronized;
        private readonly ObservableAsPropertyHelper<string> _password;
        private readonly ObservableAsPropertyHelper<string> _username;
        private bool _showInvalidUsernamePassword;
        private bool _showRenewLink;
        private bool _showErrorLink;
        private bool _hasInternetConnection;
        private LoginNavigation _navigation;
        private IUrlService _urlService;
        private ISystemInfoProvider _systemInfoProvider;

        public LoginViewModel(IAccessor accessor)
            : base(accessor)
        {
            Model = new LoginModel();

            // The Immediate scheduler makes the helper update in the same call as the model
            // change, so setting Password and then reading it returns the new value at once. The
            // watch is on Model.Password, so replacing Model would also push a new value.
            this.WhenAnyValue(vm => vm.Model.Password)
                .ToProperty(this, vm => vm.Password, out _password, scheduler: Scheduler.Immediate)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.Username)
                .ToProperty(this, vm => vm.Username, out _username, scheduler: Scheduler.Immediate)
                .RegisterWith(this);

            // Example: username "ana" with password " " gives false, because whitespace-only
            // counts as blank; both values must have visible text.
            var submittable = this.WhenAnyValue(vm => vm.Password, vm => vm.Username,
                (password, username) => !string.IsNullOrWhiteSpace(password) && !string.IsNullOrWhiteSpace(username));

            Login = DisablingCommand.CreateFromTask(_ => DoLogin(), submittable);

            // Seeding with the current state keeps the flag correct before the first change
            // notification. Later changes are moved to the main thread because the setter raises a
            // property-change notification.
            HasInternetConnection = NetworkConnectivityService.IsConnected;
            NetworkConnectivityService.IsConnectedChanged
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => HasInternetConnection = x);

            ViewForgotUsername = ReactiveCommand.CreateFromTask(DoViewForgotUsername);
            ViewResetPassword = ReactiveCommand.CreateFromTask(DoViewResetPassword);
            ViewRenew = ReactiveCommand.CreateFromTask(DoViewRenew);
            ViewSignUp = ReactiveCommand.CreateFromTask(DoViewSignUp);

            // Read once at construction, so this is also where SystemInfoProvider is first
            // resolved.
            Version = SystemInfoProvider.DisplayableVersion;
        }

        /// <summary>
        /// Each Do method opens its page synchronously and returns an already completed
        /// Task&lt;bool&gt; typed as Task, which lets it back ReactiveCommand.CreateFromTask.
        /// </summary>
        private Task DoViewForgotUsername()
        {
            UrlService.OpenForgotUsernamePage();
            return Task.FromResult(true);
        }

        private Task DoViewResetPassword()
        {
            UrlService.OpenForgotPasswordPage();
            return Task.FromResult(true);
        }

        private Task DoViewRenew()
        {
            UrlService.OpenRenewPage();
            return Task.FromResult(true);
        }

        private Task DoViewSignUp()
        {
            UrlService.OpenSignupPage();
            return Task.FromResult(true);
        }

        public ReactiveCommand<object, Unit> Login { get; }
        public ReactiveCommand<Unit, Unit> ViewForgotUsername { get; }
        public ReactiveCommand<Unit, Unit> ViewResetPassword { get; }
        public ReactiveCommand<Unit, Unit> ViewRenew { get; }
        public ReactiveCommand<Unit, Unit> ViewSignUp { get; }

        public bool AlreadySynchronized
        {
            get => _alreadySynchronized;
            set => this.RaiseAndSetIfChanged(ref _alreadySynchronized, value);
        }

        /// <summary>
        /// The getter comes from the model through _password, and the setter writes only to the
        /// model, so every change makes the round trip through LoginModel.
        /// </summary>
        public string Password
        {
            get => _password.Value;
            set => Model.Password = value;
        }

        public string Username
        {
            get => _username.Value;
            set => Model.Username = value;
        }

        public bool ShowInvalidUsernamePassword
        {
            get => _showInvalidUsernamePassword;
            set => this.RaiseAndSetIfChanged(ref _showInvalidUsernamePassword, value);
        }

        public bool ShowRenewLink
        {
            get => _showRenewLink;
            set => this.RaiseAndSetIfChanged(ref _showRenewLink, value);
        }

        public bool ShowErrorLink
        {
            get => _showErrorLink;
            set => this.RaiseAndSetIfChanged(ref _showErrorLink, value);
        }

        public bool HasInternetConnection
        {
            get => _hasInternetConnection;
            set => this.RaiseAndSetIfChanged(ref _hasInternetConnection, value);
        }

        public string Version { get; }
        /// <summary>
        /// Navigation, UrlService and SystemInfoProvider are resolved through GetDependency on
        /// first access and kept in their fields for later reads.
        /// </summary>
        public LoginNavigation Navigation => _navigation ?? (_navigation = GetDependency<LoginNavigation>());

        public IUrlService UrlService =>
            _urlService ?? (_urlService = GetDependency<IUrlService>());

        public ISystemInfoProvider SystemInfoProvider =>
            _systemInfoProvider ?? (_systemInfoProvider = GetDependency<ISystemInfoProvider>());

        private async Task DoLogin()
        {
            // All three flags are reset before each attempt, so only the message for this
            // attempt's outcome is shown.
            ShowInvalidUsernamePassword = false;
            ShowRenewLink = false;
            ShowErrorLink = false;

            // With this exact username, authentication is skipped and the password is ignored. The
            // d => true predicates delete every CachedDevice and every Device through IUnitOfWork,
            // and then the error link is shown.
            if (Username == "reset data")
            {
                Accessor.Get<IUnitOfWork>().DeleteAll<CachedDevice>(d => true);
                Accessor.Get<IUnitOfWork>().DeleteAll<Device>(d => true);

                ShowErrorLink = true;
                return;
            }

            var result = await MemberService.AuthenticateAsync(Username, Password);

            // Authorized navigates on and leaves every flag false. Any result other than the three
            // named cases falls to default and shows the error link.
            switch (result)
            {
                case AuthenticationResult.Authorized:
                    await Navigation.CompleteAsync(this);
                    break;

                case AuthenticationResult.Unauthorized:
                    ShowInvalidUsernamePassword = true;
                    break;

                // The conflict result shows the renew link instead of the invalid-credentials
                // message.
                case AuthenticationResult.TrainingPeaksConflict:
                    ShowRenewLink = true;
                    break;

                default:
                    ShowErrorLink = true;
                    break;
            }
        }
    }
}
