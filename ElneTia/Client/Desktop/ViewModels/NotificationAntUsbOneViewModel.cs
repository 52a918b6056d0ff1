/*
 * Offers a LearnMore command that opens the ANT+ help through the URL service each time it runs.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class NotificationAntUsbOneViewModel : ViewModel<object>
    {
        public NotificationAntUsbOneViewModel(IAccessor accessor) : base(accessor)
        {
            LearnMore = ReactiveCommand.CreateFromObservable<Unit>(OpenLearnMoreUrl);
        }

        public ReactiveCommand<Unit, Unit> LearnMore { get; }

        /// <summary>
        /// The help is opened when the command executes and calls this. The returned observable
        /// only reports one finished result.
        /// </summary>
        private IObservable<Unit> OpenLearnMoreUrl()
        {
            GetDependency<IUrlService>().OpenAntPlusHelp();

            return Observable.Return(Unit.Default);
        }
    }
}
