/*
 * Turns an Annotation model into display strings: a style index, a title, plain text and a short
 * local time. OnModelChanged recomputes all four whenever the model is replaced. A null model
 * yields index 0 and null strings. The online command resolves the URL service and the current
 * member each time it runs.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using System.Windows.Input;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class AnnotationViewModel : ViewModel<Annotation>
    {
        private readonly ITextService _textService;
        private byte _styleIndex;
        private string _text;
        private string _title;
        private string _time;

        public AnnotationViewModel(IAccessor accessor, ITextService textService) : base(accessor)
        {
            _textService = textService ?? throw new ArgumentNullException(nameof(textService));

            OpenOnlineCommand = CreateCommand(s => s.OpenAnnotationOnline(GetDependency<IMemberService>().CurrentMember, Model));
        }

        public ICommand OpenOnlineCommand { get; }

        public byte StyleIndex
        {
            get => _styleIndex;
            set => this.RaiseAndSetIfChanged(ref _styleIndex, value);
        }

        public string Text
        {
            get => _text;
            private set => this.RaiseAndSetIfChanged(ref _text, value);
        }

        public string Title
        {
            get => _title;
            private set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public string Time
        {
            get => _time;
            private set => this.RaiseAndSetIfChanged(ref _time, value);
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            StyleIndex = Model?.StyleIndex ?? 0;
            Title = Model?.Title;

            // Each newline becomes two platform newlines before the text is trimmed and
            // HTML-decoded. A null model gives an empty string here.
            var text = WebUtility.HtmlDecode(Model?.Text.Replace("\n", Environment.NewLine + Environment.NewLine).Trim() ?? string.Empty);
            // Text that is empty or whitespace-only becomes null. Any other text has its HTML
            // stripped.
            Text = string.IsNullOrWhiteSpace(text) ? null : _textService.StripHtml(text);

            var timeOfDay = Model?.TimeOfDay;
            // TimeOfDay is counted in seconds from midnight and formatted as a short time in the
            // current culture. For example, 3600 shows as 1:00 AM in an en-US culture.
            Time = timeOfDay.HasValue ? DateTime.Today.AddSeconds(timeOfDay.Value).ToString("t") : null;
        }

        private ICommand CreateCommand(Action<IUrlService> action)
        {
            // The synchronous action is wrapped in a task that has already completed, so the
            // command finishes as soon as the action returns.
            return ReactiveCommand.CreateFromTask(token =>
            {
                action(GetDependency<IUrlService>());
                return Task.FromResult(System.Reactive.Unit.Default);
            });
        }
    }
}
