/*
 * Shows a generic prompt with up to four coloured buttons. Button text and visibility, title,
 * message and icon are each mirrored one-to-one from the model as read-only properties. The view
 * binds to the view model while the model decides the content. Clicking a button writes the
 * matching PromptResult to the model, which is how the caller learns which button was pressed.
 */
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class PromptViewModel : ViewModel<PromptModel>
	{
		/// <summary>
		/// Each helper follows one model property. ToProperty is given no initial value, so strings
		/// read null and flags read false until a model provides values.
		/// </summary>
		private readonly ObservableAsPropertyHelper<string> _blueButtonText;
		private readonly ObservableAsPropertyHelper<string> _grayButtonText;
		private readonly ObservableAsPropertyHelper<string> _greenButtonText;
		private readonly ObservableAsPropertyHelper<string> _message;
		private readonly ObservableAsPropertyHelper<string> _redButtonText;
		private readonly ObservableAsPropertyHelper<bool> _showBlueButton;
		private readonly ObservableAsPropertyHelper<bool> _showGrayButton;
		private readonly ObservableAsPropertyHelper<bool> _showGreenButton;
		private readonly ObservableAsPropertyHelper<bool> _showRedButton;
		private readonly ObservableAsPropertyHelper<string> _title;
		private readonly ObservableAsPropertyHelper<object> _icon;

		public PromptViewModel(IAccessor accessor) : base(accessor)
		{
			// Watching the Model.X chain picks up a newly assigned model as well as later changes
			// that the model reports.
			this.WhenAnyValue(vm => vm.Model.BlueButtonText).ToProperty(this, vm => vm.BlueButtonText, out _blueButtonText).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.GrayButtonText).ToProperty(this, vm => vm.GrayButtonText, out _grayButtonText).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.GreenButtonText).ToProperty(this, vm => vm.GreenButtonText, out _greenButtonText).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.Message).ToProperty(this, vm => vm.Message, out _message).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.RedButtonText).ToProperty(this, vm => vm.RedButtonText, out _redButtonText).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.ShowBlueButton).ToProperty(this, vm => vm.ShowBlueButton, out _showBlueButton).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.ShowGrayButton).ToProperty(this, vm => vm.ShowGrayButton, out _showGrayButton).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.ShowGreenButton).ToProperty(this, vm => vm.ShowGreenButton, out _showGreenButton).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.ShowRedButton).ToProperty(this, vm => vm.ShowRedButton, out _showRedButton).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.Title).ToProperty(this, vm => vm.Title, out _title).RegisterWith(this);
			this.WhenAnyValue(vm => vm.Model.Icon).ToProperty(this, vm => vm.Icon, out _icon).RegisterWith(this);

			// The four commands differ only in the PromptResult they write; each returns true once
			// the result is set.
			BlueClick = DisablingCommand.CreateFromTask(_ => SetResult(PromptResult.Blue));
			GrayClick = DisablingCommand.CreateFromTask(_ => SetResult(PromptResult.Gray));
			GreenClick = DisablingCommand.CreateFromTask(_ => SetResult(PromptResult.Green));
			RedClick = DisablingCommand.CreateFromTask(_ => SetResult(PromptResult.Red));
		}

		/// <summary>
		/// Commands take an object parameter, which the handlers ignore.
		/// </summary>
		public ReactiveCommand<object, bool> BlueClick { get; }

		public string BlueButtonText => _blueButtonText.Value;

		public ReactiveCommand<object, bool> GrayClick { get; }

		public string GrayButtonText => _grayButtonText.Value;

		public ReactiveCommand<object, bool> GreenClick { get; }

		public string GreenButtonText => _greenButtonText.Value;

		public string Message => _message.Value;

		public ReactiveCommand<object, bool> RedClick { get; }

		public string RedButtonText => _redButtonText.Value;

		public bool ShowBlueButton => _showBlueButton.Value;

		public bool ShowGrayButton => _showGrayButton.Value;

		public bool ShowGreenButton => _showGreenButton.Value;

		public bool ShowRedButton => _showRedButton.Value;

		public string Title => _title.Value;
		
		public object Icon => _icon.Value;

		private Task<bool> SetResult(PromptResult result)
		{
			// The model holds a single answer, so a later click overwrites an earlier one.
			Model.Result = result;
			return Task.FromResult(true);
		}
	}
}
