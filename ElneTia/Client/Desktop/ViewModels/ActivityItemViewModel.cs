/*
 * Bindable state for one activity entry: Content, IsSkipped and RacePriority raise change
 * notifications through RaiseAndSetIfChanged only when the value differs, while SelectCommand is a
 * plain settable property.
 */
using System.Windows.Input;
using ReactiveUI;

namespace ElneTia.Client.Desktop.ViewModels
{
	public class ActivityItemViewModel : BaseViewModel
	{
		private object _content;
		private bool _isSkipped;
		private string _racePriority;

		public object Content
		{
			get => _content;
			set => this.RaiseAndSetIfChanged(ref _content, value);
		}

		public ICommand SelectCommand { get; set; }

		public bool IsSkipped
		{
			get => _isSkipped;
			set => this.RaiseAndSetIfChanged(ref _isSkipped, value);
		}

		public string RacePriority
		{
			get => _racePriority;
			set => this.RaiseAndSetIfChanged(ref _racePriority, value);
		}
	}
}
