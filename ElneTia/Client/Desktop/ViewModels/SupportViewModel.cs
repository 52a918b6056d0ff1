/*
 * Exposes ten bindable commands, each of which, when run, resolves the URL service and calls one
 * of its open methods. The constructor builds all of them through the shared CreateCommand helper,
 * so they behave alike and differ only in which service method they call. The command parameter is
 * ignored.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class SupportViewModel : ViewModel<object>
    {
        public SupportViewModel(IAccessor accessor) : base(accessor)
        {
            ViewBlog = CreateCommand(s => s.OpenBlog());
            ViewDisclaimer = CreateCommand(s => s.OpenDisclaimer());
            ViewHelpCenter = CreateCommand(s => s.OpenHelpCenter());
            ViewPodcast = CreateCommand(s => s.OpenPodcastPage());
            ViewPrivacyPolicy = CreateCommand(s => s.OpenPrivacyPolicy());
            ViewRefundPolicy = CreateCommand(s => s.OpenRefundPolicy());
            ViewSupportTicket = CreateCommand(s => s.OpenSupportTicketPage());
            ViewTermsAndConditions = CreateCommand(s => s.OpenTermsAndConditions());
            ViewElneTia = CreateCommand(s => s.OpenWebSite());
            ViewTrainingPeaks = CreateCommand(s => s.OpenTrainingPeaks());
        }

        public ICommand ViewBlog { get; set; }

        public ICommand ViewDisclaimer { get; set; }

        public ICommand ViewHelpCenter { get; set; }

        public ICommand ViewPodcast { get; set; }

        public ICommand ViewPrivacyPolicy { get; set; }

        public ICommand ViewRefundPolicy { get; set; }

        public ICommand ViewSupportTicket { get; set; }

        public ICommand ViewTermsAndConditions { get; set; }

        public ICommand ViewElneTia { get; set; }

        public ICommand ViewTrainingPeaks { get; set; }

        /// <summary>
        /// Wraps a synchronous call on the URL service in a ReactiveCommand. The service is looked
        /// up on each execution rather than in the constructor, so it only has to be resolvable
        /// when a command is actually invoked.
        /// </summary>
        private ICommand CreateCommand(Action<IUrlService> action)
        {
            return ReactiveCommand.CreateFromTask<Unit>(_ =>
            {
                action.Invoke(GetDependency<IUrlService>());
                // The action has already run synchronously by this point, so an already-completed
                // task is returned.
                return Task.FromResult(Unit.Default);
            });
        }
    }
}
