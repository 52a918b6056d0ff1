/*
 * Holds the title, message, icon and result of a prompt with up to four coloured buttons for
 * binding. Each button is shown only when its text is non-blank: setting a button's text also sets
 * the matching Show flag, which is read-only from outside. The chosen result is published both as
 * a property change and on the ResultChanged observable, and both fire only when the value
 * actually changes.
 */
using System;
using System.Reactive.Subjects;
using ReactiveUI;

namespace ElneTia.Client.Desktop.Models
{
    public class PromptModel : ReactiveObject
    {
        public string BlueButtonText
        {
            get { return _blueButtonText; }

            // Null, empty or whitespace-only text hides the button. The Show flag is recomputed on
            // every set, even when the text is unchanged. The gray, green and red buttons follow
            // the same rule.
            set
            {
                this.RaiseAndSetIfChanged(ref _blueButtonText, value);
                ShowBlueButton = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string GrayButtonText
        {
            get { return _grayButtonText; }

            set
            {
                this.RaiseAndSetIfChanged(ref _grayButtonText, value);
                ShowGrayButton = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string GreenButtonText
        {
            get { return _greenButtonText; }

            set
            {
                this.RaiseAndSetIfChanged(ref _greenButtonText, value);
                ShowGreenButton = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string RedButtonText
        {
            get { return _redButtonText; }

            set
            {
                this.RaiseAndSetIfChanged(ref _redButtonText, value);
                ShowRedButton = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string Message
        {
            get { return _message; }
            set { this.RaiseAndSetIfChanged(ref _message, value); }
        }

        public bool ShowBlueButton
        {
            get { return _showBlueButton; }
            private set { this.RaiseAndSetIfChanged(ref _showBlueButton, value); }
        }

        public bool ShowGrayButton
        {
            get { return _showGrayButton; }
            private set { this.RaiseAndSetIfChanged(ref _showGrayButton, value); }
        }

        public bool ShowRedButton
        {
            get { return _showRedButton; }
            private set { this.RaiseAndSetIfChanged(ref _showRedButton, value); }
        }

        public bool ShowGreenButton
        {
            get { return _showGreenButton; }
            private set { this.RaiseAndSetIfChanged(ref _showGreenButton, value); }
        }

        public string Title
        {
            get { return _title; }
            set { this.RaiseAndSetIfChanged(ref _title, value); }
        }

        public object Icon
        {
            get { return _icon; }

            set { this.RaiseAndSetIfChanged(ref _icon, value); }
        }

        public PromptResult Result
        {
            get { return _result; }
            // The subject is notified before the field changes, so ResultChanged subscribers run
            // while Result still returns the old value. Setting the same value again emits
            // nothing: after the default, a new value is pushed once, and repeating it pushes
            // nothing.
            set
            {
                if (value != _result)
                {
                    _resultChanged.OnNext(value);
                }

                this.RaiseAndSetIfChanged(ref _result, value);
            }
        }

        public IObservable<PromptResult> ResultChanged => _resultChanged;

        /// <summary>
        /// A plain Subject keeps no history, so subscribers only see results set after they
        /// subscribe; it is never completed here.
        /// </summary>
        private readonly ISubject<PromptResult> _resultChanged = new Subject<PromptResult>();
        private string _blueButtonText;
        private string _grayButtonText;
        private string _greenButtonText;

        private string _redButtonText;

        private string _message;

        private bool _showBlueButton;

        private bool _showGrayButton;

        private bool _showRedButton;

        private bool _showGreenButton;

        private string _title;
        private object _icon;
        private PromptResult _result;
    }
}
