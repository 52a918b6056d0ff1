/*
 * Exposes seven app-wide commands that each open one page through the URL service. The properties
 * stay null until Initialize runs, and calling Initialize again replaces all of them. Each command
 * resolves IUrlService from the captured accessor when it executes, not when it is created, so the
 * service only has to be registered by the time a command is used.
 */
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client
{
    public static class WebCommands
    {
        public static ICommand ViewAccountInformationPage { get; private set; }
        public static ICommand ViewChangePaymentMethodPage { get; private set; }
        public static ICommand ViewDisclaimer { get; private set; }
        public static ICommand ViewPrivacyPolicy { get; private set; }
        public static ICommand ViewRefundPage { get; private set; }
        public static ICommand ViewRefundPolicy { get; private set; }
        public static ICommand ViewTermsAndConditions { get; private set; }
        
        public static void Initialize(IAccessor accessor)
        {
            ViewAccountInformationPage = CreateCommand(accessor, s => s.OpenAccountInformation());
            ViewChangePaymentMethodPage = CreateCommand(accessor, s => s.OpenChangePaymentMethodPage());
            ViewDisclaimer = CreateCommand(accessor, s => s.OpenDisclaimer());
            ViewPrivacyPolicy = CreateCommand(accessor, s => s.OpenPrivacyPolicy());
            ViewRefundPage = CreateCommand(accessor, s => s.OpenRefundPage());
            ViewRefundPolicy = CreateCommand(accessor, s => s.OpenRefundPolicy());
            ViewTermsAndConditions = CreateCommand(accessor, s => s.OpenTermsAndConditions());
        }

        private static ICommand CreateCommand(IAccessor accessor, System.Action<IUrlService> action)
        {
            // The action runs synchronously and the returned task is already completed with Unit,
            // so execution finishes as soon as the URL service call returns.
            return ReactiveCommand.CreateFromTask(delegate()
            {
                action(accessor.Get<IUrlService>());
                return Task.FromResult(Unit.Default);
            });
        }
    }
}
