/*
 * Holds the username and password entered for signing in, raising a change notification whenever
 * either value actually changes.
 */
using ReactiveUI;

namespace ElneTia.Client.Desktop.Models {
	public class LoginModel : ReactiveObject {
		private string _password;
		public string Password {
			get => _password;
			set => this.RaiseAndSetIfChanged(ref _password, value);
		}

		private string _username;
		public string Username {
			get => _username;
			set => this.RaiseAndSetIfChanged(ref _username, value);
		}
	}
}
