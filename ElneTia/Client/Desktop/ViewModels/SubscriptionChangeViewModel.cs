/*
 * Backs a subscription-change screen: each time the model changes it builds an annual and a
 * monthly option from the model's price, alternate price and billing periodicity, marks the one
 * matching the current periodicity as current and preselects it. Choosing an option enables saving
 * only when it is not the current plan. Saving does not change the model itself; it executes the
 * parent view model's switch command, so ParentViewModel must be set first. OptionModel derives
 * display text, including the yearly savings message shown on a non-current annual option.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Interfaces;
using ElneTia.Model;
using ElneTia.WellKnown;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class SubscriptionChangeViewModel : ViewModel<SubscriptionModel>
    {
        public SubscriptionChangeViewModel(IAccessor accessor) : base(accessor)
        {
            // The command can execute only while CanSave is true, which the Option setter
            // maintains.
            SaveCommand = ReactiveCommand.CreateFromTask(_ => Save(), this.WhenAnyValue(x => x.CanSave));
        }

        #region props

        public string Title => "Change Subscription";

        public SubscriptionViewModel ParentViewModel { get; set; }

        private bool _canSave;
        public bool CanSave { get => _canSave; private set => this.RaiseAndSetIfChanged(ref _canSave, value); }

        private string _current;
        public string Current { get => _current; private set => this.RaiseAndSetIfChanged(ref _current, value); }

        private string _nextBillingDateFormatted;
        public string NextBillingDateFormatted { get => _nextBillingDateFormatted; private set => this.RaiseAndSetIfChanged(ref _nextBillingDateFormatted, value); }

        private string _paidThruDateFormatted;
        public string PaidThruDateFormatted { get => _paidThruDateFormatted; private set => this.RaiseAndSetIfChanged(ref _paidThruDateFormatted, value); }

        private OptionModel _annualOption;
        public OptionModel AnnualOption { get => _annualOption; private set => this.RaiseAndSetIfChanged(ref _annualOption, value); }

        private OptionModel _monthlyOption;
        public OptionModel MonthlyOption { get => _monthlyOption; private set => this.RaiseAndSetIfChanged(ref _monthlyOption, value); }

        private OptionModel[] _options;
        public OptionModel[] Options { get => _options; private set => this.RaiseAndSetIfChanged(ref _options, value); }

        private OptionModel _option;
        public OptionModel Option
        {
            get => _option;
            set
            {
                this.RaiseAndSetIfChanged(ref _option, value);
                // Reselecting the current plan, or clearing the selection, disables saving.
                CanSave = value != null && value.IsCurrent == false;
            }
        }

        #endregion props

        #region commands

        public ICommand SaveCommand { get; }

        #endregion commands

        #region overrides

        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            if (Model == null)
            {
                // A null model clears every derived value; setting Option to null also turns
                // CanSave off.
                Current = null;
                NextBillingDateFormatted = PaidThruDateFormatted = null;
                Options = null;
                Option = AnnualOption = MonthlyOption = null;
                return;
            }

            // The model's Price belongs to its current periodicity and AlternatePrice to the other
            // plan, so the two are swapped when annual is not current; each option then holds its
            // own price in Price and the other plan's in AlternatePrice. Example: a monthly plan
            // with Price 10 and AlternatePrice 100 yields an annual option priced 100 with
            // alternate 10. Missing prices become 0.
            AnnualOption = Model.BillingPeriodicity == BillingPeriodicity.Annually
                ? new OptionModel(
                    periodicity: BillingPeriodicity.Annually,
                    price: Model.Price ??  0.0m,
                    alternatePrice: Model.AlternatePrice ?? 0.0m,
                    isCurrent: true)
                : new OptionModel(
                    periodicity: BillingPeriodicity.Annually,
                    price: Model.AlternatePrice ?? 0.0m,
                    alternatePrice: Model.Price ??  0.0m);

            // Any periodicity other than Annually counts as monthly here, so exactly one of the
            // two options is current and the Single call below finds one.
            MonthlyOption = Model.BillingPeriodicity != BillingPeriodicity.Annually
                ? new OptionModel(
                    periodicity: BillingPeriodicity.Monthly,
                    price: Model.Price ?? 0.0m,
                    alternatePrice: Model.AlternatePrice ?? 0.0m,
                    isCurrent: true)
                : new OptionModel(
                    periodicity: BillingPeriodicity.Monthly,
                    price: Model.AlternatePrice ?? 0.0m,
                    alternatePrice: Model.Price ?? 0.0m);

            Current = $"{Model.BillingPeriodicity.ToAdjective()} Plan";

            NextBillingDateFormatted = Model.NextBillingDate?.ToString(DateTimeFormat.Medium);
            // The paid-through date is the day before the next billing date; both texts are null
            // when there is no next billing date.
            PaidThruDateFormatted = Model.NextBillingDate?.AddDays(-1).ToString(DateTimeFormat.Medium);

            // Monthly is listed before annual.
            Options = new[] { MonthlyOption, AnnualOption };

            Option = Options.Single(x => x.IsCurrent);
        }

        private Task Save()
        {
            // With no model nothing is executed; otherwise the switch is delegated to the parent's
            // command.
            if (Model == null) return Task.FromResult(false);

            ParentViewModel.SwitchCommand.Execute(null);

            return Task.FromResult(true);
        }

        #endregion overrides

        public class OptionModel
        {
            public OptionModel(BillingPeriodicity periodicity, decimal price, decimal alternatePrice, bool isCurrent = false)
            {
                AlternatePrice = alternatePrice;
                IsCurrent = isCurrent;
                Periodicity = periodicity;
                Price = price;
            }

            public decimal AlternatePrice { get; }
            public string BenefitMessage
            {
                get
                {
                    // Only a non-current annual option carries a message.
                    if (Periodicity == BillingPeriodicity.Monthly || IsCurrent) return null;

                    // AlternatePrice on the annual option is the monthly price, so this is a year
                    // of monthly billing. Example: monthly 10 gives 120; annual 100 saves 20, and
                    // 20/120 formats as "17%".
                    var totalPriceForMonthlyOption = AlternatePrice * 12;
                    var savings = totalPriceForMonthlyOption - Price;
                    // Also returns before the division when both prices are zero, since the
                    // savings are then 0.
                    if (savings <= decimal.Zero) return null;

                    var percent = (double)savings / (double)totalPriceForMonthlyOption;
                    return $"Save {savings.ToString("C0", SubscriptionViewModel.CurrencyCulture)} ({percent:0%}) a year with an Annual Subscription";
                }
            }
            public bool IsCurrent { get; }
            public BillingPeriodicity Periodicity { get; }
            public string PeriodicityAdjective => Periodicity.ToPlanAdjective();
            public string PeriodicityAdverb => Periodicity.ToAdverb();
            public string PeriodicityNoun => Periodicity.ToNoun();
            public decimal Price { get; }
            public string PriceFormattedBald => SubscriptionViewModel.FormatePriceBald(Price, true);
        }
    }
}
