/*
 * Drives a subscription screen: it loads the account's subscription, copies the returned
 * SubscriptionModel into bindable properties, and lets the user cancel, reactivate, or switch
 * between billing periodicities. Every server call goes through a nested SubscriptionWorkItem,
 * which may ask for confirmation, shows the Loading state, checks connectivity, sends the request
 * with a timeout, and then, on the main thread, either refreshes the view model from the new model
 * or shows an error prompt that offers a retry. State picks which screen is shown. Refresh
 * recomputes it from the model, and the close interceptor calls Refresh to leave the Change
 * screen. Derived text properties stay current because the setters they depend on raise their
 * change notifications.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ElneTia.Client.Api;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class SubscriptionViewModel : ViewModel, ICloseInterceptor
    {
        /// <summary>
        /// Fixed culture for every price string, so "C" formats give a dollar sign and "N" formats
        /// use comma grouping and a period decimal, whatever the user's locale.
        /// </summary>
        public static readonly CultureInfo CurrencyCulture = new CultureInfo("en-US");

        /// <summary>
        /// Applied through Rx Timeout in SubscriptionWorkItem.RunAsync; a request that produces
        /// nothing within 15 seconds reaches OnFailure as an error and gets the retry prompt.
        /// </summary>
        public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Default loading caption; SetLoading falls back to it when no text is given, so ending a
        /// load also resets the caption to this value.
        /// </summary>
        private const string UpdatingText = "Updating Account";

        private ApiClientContext _api;

        /// <summary>
        /// Created lazily by ChangeViewModel and discarded by Refresh so that a new one is built
        /// for the next model.
        /// </summary>
        private SubscriptionChangeViewModel _changeViewModel;

        private SubscriptionNavigation _navigation;

        /// <summary>
        /// Chooses the visible screen; SetLoading sets it to Loading, DrillInCommand to Change, and
        /// Refresh to Free, Canceling or Active.
        /// </summary>
        private SubscriptionViewModelState _state;

        private string _loadingText;

        private bool _isFailure;

        private string _message;

        private BillingPeriodicity _billingPeriodicity;

        private string _description;

        private bool _isCanceling;

        private bool _isInRefundPeriod;

        private bool _isPending;

        private decimal? _price;

        private BillingPeriodicity _alternatePeriodicity;

        private decimal? _alternatePrice;

        private DateTime? _nextBillingDate;

        private string _paymentIdentifier;

        private string _paymentInstitution;

        private PaymentMethodType? _paymentMethodType;

        private readonly ObservableAsPropertyHelper<string> _paymentMethodSummary;

        public SubscriptionViewModel(IAccessor accessor) : base(accessor)
        {
            // Recomputes the summary whenever any of the three payment properties changes; Refresh
            // sets them one after another, so intermediate values appear before the summary
            // settles on the final combination.
            _paymentMethodSummary =
                this.WhenAnyValue(vm => vm.PaymentMethodType, vm => vm.PaymentIdentifier, vm => vm.PaymentInstitution)
                    .Select(_ => GetPaymentMethodSummary())
                    .ToProperty(this, x => x.PaymentMethodSummary);

            // Only switches the screen; no request is sent and nothing is confirmed.
            DrillInCommand = DisablingCommand.CreateFromTask(_ =>
                                                             {
                                                                 State = SubscriptionViewModelState.Change;
                                                                 return Task.FromResult(Unit.Default);
                                                             });

            // Each execution builds a fresh work item, as the two commands below also do; false
            // means this is not a retry, so ConfirmAsync is asked before anything is sent.
            CancelCommand = DisablingCommand.CreateFromTask(_ => new CancelSubscriptionWorkItem(this).RunAsync(false));

            ContinueCommand = DisablingCommand.CreateFromTask(_ => new ContinueSubscriptionWorkItem(this).RunAsync(false));

            SwitchCommand = DisablingCommand.CreateFromTask(_ => new SwitchSubscriptionWorkItem(this).RunAsync(false));
        }

        /// <summary>
        /// Resolved once and cached; the work items reach the subscription endpoints through it.
        /// </summary>
        private ApiClientContext Api => _api ?? (_api = GetDependency<ApiClientContext>());

        public ReactiveCommand<object, Unit> DrillInCommand { get; }

        /// <summary>
        /// Built on first read from the SubscriptionModel current at that moment; Refresh clears
        /// the cache so the next read picks up the new model.
        /// </summary>
        public SubscriptionChangeViewModel ChangeViewModel => _changeViewModel ?? (_changeViewModel = CreateChangeViewModel());

        public SubscriptionNavigation Navigation => _navigation ?? (_navigation = GetDependency<SubscriptionNavigation>());

        public SubscriptionViewModelState State
        {
            get => _state;
            set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        public string Title => "Subscription";

        public string LoadingText
        {
            get => _loadingText;
            set => this.RaiseAndSetIfChanged(ref _loadingText, value);
        }

        public bool IsFailure
        {
            get => _isFailure;
            set => this.RaiseAndSetIfChanged(ref _isFailure, value);
        }

        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public BillingPeriodicity BillingPeriodicity
        {
            get => _billingPeriodicity;
            set
            {
                // The left operand is read before the call, so this compares the old value with
                // the new one that RaiseAndSetIfChanged returns; the three derived texts are
                // re-announced only when the periodicity really changed.
                if (_billingPeriodicity != this.RaiseAndSetIfChanged(ref _billingPeriodicity, value))
                {
                    this.RaisePropertyChanged(nameof(BillingPeriodicityAbbreviation));
                    this.RaisePropertyChanged(nameof(BillingPeriodicityAdjective));
                    this.RaisePropertyChanged(nameof(BillingPeriodicityPlanAdjective));
                }
            }
        }

        public string BillingPeriodicityAbbreviation => BillingPeriodicity.ToAbbreviation();

        public string BillingPeriodicityAdjective => BillingPeriodicity.ToAdjective();

        public string BillingPeriodicityPlanAdjective => BillingPeriodicity.ToPlanAdjective();

        public string Description
        {
            get => _description;
            set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public bool IsCanceling
        {
            get => _isCanceling;
            set => this.RaiseAndSetIfChanged(ref _isCanceling, value);
        }

        public bool IsInRefundPeriod
        {
            get => _isInRefundPeriod;
            set => this.RaiseAndSetIfChanged(ref _isInRefundPeriod, value);
        }

        public bool IsPending
        {
            get => _isPending;
            set => this.RaiseAndSetIfChanged(ref _isPending, value);
        }

        public decimal? Price
        {
            get => _price;
            set
            {
                var a = _price;
                var b = this.RaiseAndSetIfChanged(ref _price, value);
                // Same old-versus-new check as BillingPeriodicity, written with locals; equal
                // nullable values, including two nulls, raise nothing extra.
                if (!(a == b))
                {
                    this.RaisePropertyChanged(nameof(PriceFormattedBald));
                }
            }
        }

        /// <summary>
        /// Formats without a currency symbol; FormatePriceBald decides when the cents are dropped.
        /// </summary>
        public string PriceFormattedBald => FormatePriceBald(Price);

        public BillingPeriodicity AlternatePeriodicity
        {
            get => _alternatePeriodicity;
            set => this.RaiseAndSetIfChanged(ref _alternatePeriodicity, value);
        }

        public decimal? AlternatePrice
        {
            get => _alternatePrice;
            set => this.RaiseAndSetIfChanged(ref _alternatePrice, value);
        }

        public DateTime? NextBillingDate
        {
            get => _nextBillingDate;
            set
            {
                var a = _nextBillingDate;
                var b = this.RaiseAndSetIfChanged(ref _nextBillingDate, value);
                if (!(a == b))
                {
                    this.RaisePropertyChanged(nameof(NextBillingDateFormatted));
                }
            }
        }

        /// <summary>
        /// Null when no billing date is set, because the conditional access skips formatting.
        /// </summary>
        public string NextBillingDateFormatted => NextBillingDate?.ToString(ElneTia.WellKnown.DateTimeFormat.Medium);

        public string PaymentIdentifier
        {
            get => _paymentIdentifier;
            set => this.RaiseAndSetIfChanged(ref _paymentIdentifier, value);
        }

        public string PaymentInstitution
        {
            get => _paymentInstitution;
            set => this.RaiseAndSetIfChanged(ref _paymentInstitution, value);
        }

        public PaymentMethodType? PaymentMethodType
        {
            get => _paymentMethodType;
            set
            {
                var a = _paymentMethodType;
                var b = this.RaiseAndSetIfChanged(ref _paymentMethodType, value);
                if (!(a == b))
                {
                    this.RaisePropertyChanged(nameof(PaymentMethodInstructions));
                }
            }
        }

        /// <summary>
        /// Gives text only for CreditCard and PayPal; any other or null method type gives null. The
        /// PaymentMethodType setter re-announces it.
        /// </summary>
        public string PaymentMethodInstructions
        {
            get
            {
                var type = PaymentMethodType;
                if (type == ElneTia.Model.PaymentMethodType.CreditCard)
                {
                    return "Update your credit or debit card information, or pay with PayPal, online.";
                }

                return type == ElneTia.Model.PaymentMethodType.PayPal
                           ? "Update your PayPal information, or pay with a credit card, online."
                           : null;
            }
        }

        /// <summary>
        /// Read from the pipeline built in the constructor rather than computed on each read.
        /// </summary>
        public string PaymentMethodSummary => _paymentMethodSummary.Value;

        public SubscriptionModel SubscriptionModel { get; private set; }

        public ICommand CancelCommand { get; }

        public ICommand ContinueCommand { get; }

        public ICommand SwitchCommand { get; }

        public ICommand ShowHowToUpdatePopupCommand { get; }

        /// <summary>
        /// Resolves a new child view model and registers it with this one so that Refresh can
        /// deregister it later, then hands it the current model and a reference back to this view
        /// model.
        /// </summary>
        private SubscriptionChangeViewModel CreateChangeViewModel()
        {
            var vm = GetDependency<SubscriptionChangeViewModel>().RegisterWith(this);
            vm.Model = SubscriptionModel;
            vm.ParentViewModel = this;
            return vm;
        }

        /// <summary>
        /// Returns null when there is no price. Two decimals are kept with N2 unless shortening is
        /// allowed and the fractional part is under one cent: 120.00 gives "120", 10.004 gives
        /// "10", 9.99 gives "9.99", and 1234.5 gives "1,234.50". With canShorten false, every value
        /// keeps two decimals.
        /// </summary>
        public static string FormatePriceBald(decimal? price, bool canShorten = true)
        {
            if (!price.HasValue)
            {
                return null;
            }

            var value = price.Value;
            var format = "N2";
            // Subtracting Math.Truncate removes the whole part and leaves the fraction.
            if (canShorten && value - Math.Truncate(value) < 0.01m)
            {
                format = "N0";
            }

            return value.ToString(format, CurrencyCulture);
        }

        /// <summary>
        /// PayPal shows only the identifier. A credit card shows "institution ending in
        /// identifier", or the institution alone when the identifier is blank; a card with
        /// identifier 1234 and no extra info becomes "Credit Card ending in 1234". Other or null
        /// types give null.
        /// </summary>
        private string GetPaymentMethodSummary()
        {
            if (PaymentMethodType == ElneTia.Model.PaymentMethodType.PayPal)
            {
                return PaymentIdentifier;
            }

            if (PaymentMethodType == ElneTia.Model.PaymentMethodType.CreditCard)
            {
                return string.IsNullOrWhiteSpace(PaymentIdentifier)
                           ? PaymentInstitution
                           : $"{PaymentInstitution} ending in {PaymentIdentifier}";
            }

            return null;
        }

        private void ShowHowToUpdatePopup()
        {
        }

        private void DoShowHowToUpdatePopup(object obj)
        {
        }

        /// <summary>
        /// Every dialog from the work items is routed here and shown through
        /// SubscriptionNavigation, which receives this view model.
        /// </summary>
        private Task<PromptResult> PromptAsync(PromptModel model)
        {
            return Navigation.PromptAsync(this, model);
        }

        /// <summary>
        /// Rebuilds from the stored model, so it needs a model from an earlier successful request;
        /// with a null SubscriptionModel, Refresh(model) dereferences null.
        /// </summary>
        public void Refresh()
        {
            Refresh(SubscriptionModel);
        }

        private void Refresh(SubscriptionModel model)
        {
            // Dropping the old child means the next ChangeViewModel read builds one bound to the
            // new model instead of keeping a stale copy.
            if (_changeViewModel != null)
            {
                Deregister(_changeViewModel);
                _changeViewModel = null;
            }

            // Assigned before the notification below so that a binding that rereads
            // ChangeViewModel creates the child with the new model.
            SubscriptionModel = model;
            this.RaisePropertyChanged(nameof(ChangeViewModel));
            BillingPeriodicity = model.BillingPeriodicity;
            // The alternate plan is always the other one of Monthly and Annually. Any periodicity
            // other than Monthly maps to Monthly.
            AlternatePeriodicity = model.BillingPeriodicity == BillingPeriodicity.Monthly
                                       ? BillingPeriodicity.Annually
                                       : BillingPeriodicity.Monthly;
            Description = model.Description;
            NextBillingDate = model.NextBillingDate;
            Price = model.Price;
            AlternatePrice = model.AlternatePrice;
            IsCanceling = model.IsCanceling;
            IsInRefundPeriod = model.IsInRefundPeriod;
            IsPending = model.IsPending;
            // Cleared first so that a model with no payment method, or with a type other than
            // PayPal or CreditCard, keeps no values from the previous model.
            PaymentIdentifier = null;
            PaymentInstitution = null;
            // A null PaymentMethod gives a null type, which matches neither branch below.
            PaymentMethodType = model.PaymentMethod?.Type;
            if (PaymentMethodType == ElneTia.Model.PaymentMethodType.PayPal)
            {
                PaymentIdentifier = model.PaymentMethod.Identifier;
                PaymentInstitution = "PayPal";
            }
            else if (PaymentMethodType == ElneTia.Model.PaymentMethodType.CreditCard)
            {
                PaymentIdentifier = model.PaymentMethod.Identifier;
                // Falls back to the generic label when the extra info is blank; that label then
                // appears in the summary.
                PaymentInstitution = string.IsNullOrWhiteSpace(model.PaymentMethod.AdditionalInfo)
                                         ? "Credit Card"
                                         : model.PaymentMethod.AdditionalInfo;
            }

            // IsFree takes precedence over IsCanceling, so a free plan shows the Free screen even
            // when it is marked canceling; otherwise IsCanceling picks Canceling over Active.
            if (model.IsFree)
            {
                State = SubscriptionViewModelState.Free;
            }
            else
            {
                State = model.IsCanceling
                                   ? SubscriptionViewModelState.Canceling
                                   : SubscriptionViewModelState.Active;
            }
        }

        public Task ReturnToProfileAsync()
        {
            return Navigation.ReturnToProfile(this);
        }

        /// <summary>
        /// Passing false only resets the caption and leaves State unchanged; OnSuccess relies on
        /// Refresh having already set the final state.
        /// </summary>
        private void SetLoading(bool isLoading, string text = null)
        {
            LoadingText = text ?? UpdatingText;
            if (isLoading)
            {
                State = SubscriptionViewModelState.Loading;
            }
        }

        /// <summary>
        /// The argument is ignored: the subscription is always fetched from the server, fire and
        /// forget, with no confirmation step, since GetSubscriptionWorkItem keeps the default
        /// ConfirmAsync.
        /// </summary>
        public override void SetModel(object obj)
        {
            new GetSubscriptionWorkItem(this).RunAsync(false).DoNotAwait();
        }

        /// <summary>
        /// Only the Change screen is intercepted: Refresh restores the state from the current model
        /// and true is returned. Every other state returns false with nothing changed.
        /// </summary>
        bool ICloseInterceptor.Intercept()
        {
            var state = State;
            if (state == SubscriptionViewModelState.Change)
            {
                Refresh();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles one server operation: subclasses supply the request, the prompt texts and an
        /// optional confirmation, while RunAsync drives loading, the connectivity check, the
        /// timeout and result handling. Each command creates a new instance, and a retry reruns the
        /// same instance.
        /// </summary>
        private abstract class SubscriptionWorkItem
        {
            protected SubscriptionWorkItem(SubscriptionViewModel viewModel)
            {
                if (viewModel == null)
                {
                    throw new ArgumentNullException(nameof(viewModel));
                }

                ViewModel = viewModel;
            }

            protected abstract string ErrorTitle { get; }

            protected abstract string ErrorVerb { get; }

            protected abstract string Name { get; }

            /// <summary>
            /// Shortcut to the subscription endpoints of the lazily resolved API context.
            /// </summary>
            protected Subscription Api => ViewModel.Api.Subscription;

            protected virtual string BusyText => UpdatingText;

            protected virtual string ErrorNoun => "account";

            /// <summary>
            /// For example, SwitchSubscriptionWorkItem yields "An error occurred while changing
            /// your plan..." and GetSubscriptionWorkItem "...while retrieving your account...".
            /// </summary>
            public string ErrorMessage => string.Format(
                "An error occurred while {0} your {1}. Please try again and contact support if you continue to have issues.",
                ErrorVerb,
                ErrorNoun);

            private bool IsConnected => ViewModel.NetworkConnectivityService.IsConnected;

            /// <summary>
            /// Read from the parent on every access rather than captured at construction.
            /// </summary>
            public SubscriptionModel Model => ViewModel.SubscriptionModel;

            protected SubscriptionViewModel ViewModel { get; }

            protected abstract Task<SubscriptionModel> SendAsync();

            /// <summary>
            /// The default lets the request go ahead without asking; subclasses return false to
            /// stop it without any message.
            /// </summary>
            protected virtual Task<bool> ConfirmAsync()
            {
                return Task.FromResult(true);
            }

            /// <summary>
            /// Only an HttpException with status 451 counts; any other exception, including a
            /// timeout, gives a null status and false. On a match it logs and starts the update
            /// prompt without waiting for it.
            /// </summary>
            private bool IsMinimumVersionFailure(Exception e)
            {
                var status = (e as HttpException)?.StatusCode;
                if (status == (HttpStatusCode)451)
                {
                    TrackingLastFileLogger.Log("Minimum version failure", GetType().Name);
                    NotifyMinimumVersionNotMetAsync().DoNotAwait();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Retry reruns this same work item with isRetrying true, which skips the confirmation
            /// prompt; any other choice returns to the profile.
            /// </summary>
            public async Task NotifyFailedAsync()
            {
                var model =
                    new PromptModel
                        {
                            Title = ErrorTitle,
                            Message = ErrorMessage,
                            BlueButtonText = "Retry",
                            GrayButtonText = "Cancel"
                        };
                var result = await PromptAsync(model);
                if (PromptResult.Blue == result)
                {
                    // RunAsync is virtual, so a subclass guard such as the IsCanceling check still
                    // applies on retry.
                    await RunAsync(true);
                }
                else
                {
                    await ViewModel.ReturnToProfileAsync();
                }
            }

            private async Task NotifyMinimumVersionNotMetAsync()
            {
                var model =
                    new PromptModel
                        {
                            Title = "App Update Required",
                            Message = "Please update to the latest version of the app to access your subscription.",
                            GreenButtonText = "Got It!"
                        };
                await PromptAsync(model);
                await ViewModel.ReturnToProfileAsync();
            }

            /// <summary>
            /// Shown while State is already Loading; afterwards the view returns to the profile
            /// without changing State.
            /// </summary>
            private async Task NotifyNoNetworkConnectionAsync()
            {
                var model =
                    new PromptModel
                        {
                            Title = "No Internet",
                            Message = "Internet access is needed to access your subscription. Please connect to the internet and try again.",
                            BlueButtonText = "Got It!"
                        };
                await PromptAsync(model);
                await ViewModel.ReturnToProfileAsync();
            }

            /// <summary>
            /// The version failure has its own prompt, so only the caption is reset here; every
            /// other error is logged with its full text and gets the retry prompt.
            /// </summary>
            private void OnFailure(Exception exception)
            {
                if (IsMinimumVersionFailure(exception))
                {
                    ViewModel.SetLoading(false);
                    return;
                }

                TrackingLastFileLogger.Log($"{Name} subscription failed:{Environment.NewLine}{exception.ToString()}", GetType().Name);
                NotifyFailedAsync().DoNotAwait();
            }

            /// <summary>
            /// Refresh sets the screen state from the server's model before the caption is reset.
            /// </summary>
            private void OnSuccess(SubscriptionModel model)
            {
                ViewModel.Refresh(model);
                ViewModel.SetLoading(false);
            }

            protected Task<PromptResult> PromptAsync(PromptModel model)
            {
                if (model == null)
                {
                    throw new ArgumentNullException(nameof(model));
                }

                return ViewModel.PromptAsync(model);
            }

            /// <summary>
            /// A retry skips ConfirmAsync; otherwise a false confirmation ends the call with
            /// nothing changed. The loading screen is shown before the connectivity check, so the
            /// no-network prompt appears over it.
            /// </summary>
            public virtual async Task RunAsync(bool isRetrying = false)
            {
                if (isRetrying || await ConfirmAsync())
                {
                    ViewModel.SetLoading(true, BusyText);
                    if (!IsConnected)
                    {
                        await NotifyNoNetworkConnectionAsync();
                        return;
                    }

                    // RunAsync awaits this source, which only the completion callback sets.
                    var tcs = new TaskCompletionSource<bool>();
                    // The task becomes a single-value observable. Timeout turns a slow reply into
                    // an error, and ObserveOn moves OnSuccess and OnFailure to the main thread,
                    // where the view model's properties and prompts are updated.
                    SendAsync()
                        .ToObservable()
                        .Timeout(RequestTimeout)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(
                            OnSuccess,
                            OnFailure,
                            () => tcs.SetResult(true))
                        .RegisterWith(ViewModel);

                    await tcs.Task;
                }
            }
        }

        private class CancelSubscriptionWorkItem : SubscriptionWorkItem
        {
            public CancelSubscriptionWorkItem(SubscriptionViewModel viewModel) : base(viewModel)
            {
            }

            protected override string ErrorTitle => "Cancellation Failed";

            protected override string ErrorVerb => "canceling";

            protected override string Name => "Cancel";

            /// <summary>
            /// Without a next billing date there is no end date to show, so nothing is sent. Only
            /// the red Confirm button lets the request proceed.
            /// </summary>
            protected override async Task<bool> ConfirmAsync()
            {
                var endDate = Model.NextBillingDate;
                if (!endDate.HasValue)
                {
                    return false;
                }

                var model =
                    new PromptModel
                        {
                            Title = "Cancel Subscription",
                            Message = string.Format(
                                "Are you sure you want to cancel your subscription? Your account will remain active until {0}.",
                                endDate.GetValueOrDefault().ToString(ElneTia.WellKnown.DateTimeFormat.Medium)),
                            RedButtonText = "Confirm",
                            GrayButtonText = "Cancel"
                        };
                var result = await PromptAsync(model);
                return PromptResult.Red == result;
            }

            public override async Task RunAsync(bool isRetrying = false)
            {
                // Cancellation applies only while the subscription is not already canceling, on
                // retry as well.
                if (!Model.IsCanceling)
                {
                    await base.RunAsync(isRetrying);
                }
            }

            protected override Task<SubscriptionModel> SendAsync()
            {
                return Api.CancelAsync();
            }
        }

        private class ContinueSubscriptionWorkItem : SubscriptionWorkItem
        {
            public ContinueSubscriptionWorkItem(SubscriptionViewModel viewModel) : base(viewModel)
            {
            }

            protected override string ErrorTitle => "Reactivation Failed";

            protected override string ErrorVerb => "reactivating";

            protected override string Name => "Continue";

            /// <summary>
            /// Both the end date and the price must be known. The message shows the price in the
            /// en-US currency format, so 9.99 becomes $9.99, followed by the periodicity
            /// abbreviation and the next payment date.
            /// </summary>
            protected override async Task<bool> ConfirmAsync()
            {
                var endDate = Model.NextBillingDate;
                if (!endDate.HasValue)
                {
                    return false;
                }

                var price = Model.Price;
                if (!price.HasValue)
                {
                    return false;
                }

                var model =
                    new PromptModel
                    {
                        Title = "Stop Cancellation",
                        Message = string.Format(
                                "Are you sure you want to keep your subscription active? You will continue to be charged {0}/{1} with your next payment on {2}.",
                                price.HasValue ? price.GetValueOrDefault().ToString("C", CurrencyCulture) : null,
                                Model.BillingPeriodicity.ToAbbreviation(),
                                endDate.GetValueOrDefault().ToString(ElneTia.WellKnown.DateTimeFormat.Medium)),
                        RedButtonText = "Confirm",
                        GrayButtonText = "Cancel"
                    };
                var result = await PromptAsync(model);
                return PromptResult.Red == result;
            }

            public override async Task RunAsync(bool isRetrying = false)
            {
                // Reactivation applies only while a cancellation is pending.
                if (Model.IsCanceling)
                {
                    await base.RunAsync(isRetrying);
                }
            }

            protected override Task<SubscriptionModel> SendAsync()
            {
                return Api.ContinueAsync();
            }
        }

        /// <summary>
        /// SetModel uses it to load the subscription; it has no confirmation and shows its own
        /// caption while loading.
        /// </summary>
        private class GetSubscriptionWorkItem : SubscriptionWorkItem
        {
            public GetSubscriptionWorkItem(SubscriptionViewModel viewModel) : base(viewModel)
            {
            }

            protected override string BusyText => "Retrieving Account";

            protected override string ErrorTitle => "Account Unavailable";

            protected override string ErrorVerb => "retrieving";

            protected override string Name => "Get";

            protected override Task<SubscriptionModel> SendAsync()
            {
                return Api.GetAsync();
            }
        }

        private class SwitchSubscriptionWorkItem : SubscriptionWorkItem
        {
            public SwitchSubscriptionWorkItem(SubscriptionViewModel viewModel) : base(viewModel)
            {
            }

            protected override string ErrorNoun => "plan";

            protected override string ErrorTitle => "Change Plan Failed";

            protected override string ErrorVerb => "changing";

            /// <summary>
            /// Appears in the failure log; a pending change is reported as a revert.
            /// </summary>
            protected override string Name => Model.IsPending ? "Revert" : "Switch";

            /// <summary>
            /// Needs the end date and both prices. For a next billing date D, the message says the
            /// user is paid through the day before D and that the new plan starts on D.
            /// </summary>
            protected override async Task<bool> ConfirmAsync()
            {
                var endDate = Model.NextBillingDate;
                if (!endDate.HasValue)
                {
                    return false;
                }

                var price = Model.Price;
                if (!price.HasValue)
                {
                    return false;
                }

                var alternatePrice = Model.AlternatePrice;
                if (!alternatePrice.HasValue)
                {
                    return false;
                }

                var model =
                    new PromptModel
                        {
                            Title = "Change Plan",
                            Message = string.Format(
                                "You're currently paid through {0} on the {1}/{2} plan. Your new {3}/{4} plan starts on {5}.",
                                endDate.GetValueOrDefault().AddDays(-1).ToString(ElneTia.WellKnown.DateTimeFormat.Medium),
                                price.HasValue ? price.GetValueOrDefault().ToString("C", CurrencyCulture) : null,
                                Model.BillingPeriodicity.ToNoun().ToLowerInvariant(),
                                alternatePrice.HasValue ? alternatePrice.GetValueOrDefault().ToString("C", CurrencyCulture) : null,
                                Model.BillingPeriodicity.Alternate().ToNoun().ToLowerInvariant(),
                                endDate.GetValueOrDefault().ToString(ElneTia.WellKnown.DateTimeFormat.Medium)),
                            BlueButtonText = "Confirm",
                            GrayButtonText = "Cancel"
                        };
                var result = await PromptAsync(model);
                return PromptResult.Blue == result;
            }

            public override async Task RunAsync(bool isRetrying = false)
            {
                // Plan changes are refused while a cancellation is pending.
                if (!Model.IsCanceling)
                {
                    await base.RunAsync(isRetrying);
                }
            }

            /// <summary>
            /// Always targets the alternate periodicity at the alternate price; when a change is
            /// already pending, the same request goes to RevertAsync instead of SwitchAsync.
            /// AlternatePrice.Value is read without a check; a first attempt only reaches this
            /// point after ConfirmAsync found a value.
            /// </summary>
            protected override Task<SubscriptionModel> SendAsync()
            {
                var model =
                    new SwitchModel
                    {
                        BillingPeriodicity = Model.BillingPeriodicity.Alternate(),
                        Price = Model.AlternatePrice.Value
                    };
                return Model.IsPending ? Api.RevertAsync(model) : Api.SwitchAsync(model);
            }
        }

    }
}
