/*
 * Wraps a domain Member as an editable, bindable set of profile and preference values. The
 * constructor rejects null and calls Refresh, which copies Member's values into the properties.
 * Views then edit the properties, and those edits reach Member only when Flush copies them back.
 * Calling Refresh before Flush discards unsaved edits, because Refresh overwrites every property
 * from Member.
 */
using ReactiveUI;
using System;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models {
	public class MemberModel : ReactiveObject {
		public MemberModel(Member member) {
			Member = member ?? throw new ArgumentNullException(nameof(member));
			Refresh();
		}

		/// <summary>
		/// Views can set this, but its value comes from Member only through Refresh, and Flush does
		/// not copy it back.
		/// </summary>
		private IFileId _avatar;
		public IFileId Avatar {
			get => _avatar;
			set => this.RaiseAndSetIfChanged(ref _avatar, value);
		}

		private string _firstName;
		public string FirstName {
			get => _firstName;
			private set => this.RaiseAndSetIfChanged(ref _firstName, value);
		}

		private int _ftp;
		public int Ftp {
			get => _ftp;
			set => this.RaiseAndSetIfChanged(ref _ftp, value);
		}

		/// <summary>
		/// Read straight from Member on each access, so it has no backing field and raises no
		/// change notification.
		/// </summary>
		public int Id => Member.Id;

		private double _intervalBeepVolume;
		public double IntervalBeepVolume {
			get => _intervalBeepVolume;
			set => this.RaiseAndSetIfChanged(ref _intervalBeepVolume, value);
		}

		private bool _isCadenceTriggeringPermitted;
		public bool IsCadenceTriggeringPermitted {
			get => _isCadenceTriggeringPermitted;
			set => this.RaiseAndSetIfChanged(ref _isCadenceTriggeringPermitted, value);
		}

		private bool _isMale;
		public bool IsMale {
			get => _isMale;
			set => this.RaiseAndSetIfChanged(ref _isMale, value);
		}

		private bool _isMetric;
		public bool IsMetric {
			get => _isMetric;
			set => this.RaiseAndSetIfChanged(ref _isMetric, value);
		}

		/// <summary>
		/// Stored inverted on Member: enabled here means IsSoundMuted is false there, and both
		/// Flush and Refresh negate the value when copying.
		/// </summary>
		private bool _isIntervalSoundEnabled;
		public bool IsIntervalSoundEnabled {
			get => _isIntervalSoundEnabled;
			set => this.RaiseAndSetIfChanged(ref _isIntervalSoundEnabled, value);
		}

		private bool _isWorkoutTextHidden;
		public bool IsWorkoutTextHidden {
			get => _isWorkoutTextHidden;
			set => this.RaiseAndSetIfChanged(ref _isWorkoutTextHidden, value);
		}

		private bool _isWorkoutTextSoundMuted;
		public bool IsWorkoutTextSoundMuted {
			get => _isWorkoutTextSoundMuted;
			set => this.RaiseAndSetIfChanged(ref _isWorkoutTextSoundMuted, value);
		}

		private string _lastName;
		public string LastName {
			get => _lastName;
			private set => this.RaiseAndSetIfChanged(ref _lastName, value);
		}

		public Member Member { get; }

		private int _powerSmoothingPeriod;
		public int PowerSmoothingPeriod {
			get => _powerSmoothingPeriod;
			set => this.RaiseAndSetIfChanged(ref _powerSmoothingPeriod, value);
		}

		/// <summary>
		/// Null is a valid value and is copied through as it is by both Flush and Refresh.
		/// </summary>
		private int? _trainerId;
		public int? TrainerId {
			get => _trainerId;
			set => this.RaiseAndSetIfChanged(ref _trainerId, value);
		}

		private string _username;
		public string Username {
			get => _username;
			private set => this.RaiseAndSetIfChanged(ref _username, value);
		}

		/// <summary>
		/// The constructor's Refresh replaces the starting values of this field,
		/// RideStatsPanelHeight and ShowVirtualPowerPanel with Member's values.
		/// </summary>
		private double _videoVolume = 100;
		public double VideoVolume {
			get => _videoVolume;
			set => this.RaiseAndSetIfChanged(ref _videoVolume, value);
		}

		private double _rideStatsPanelHeight = 312;
		public double RideStatsPanelHeight {
			get => _rideStatsPanelHeight;
			set => this.RaiseAndSetIfChanged(ref _rideStatsPanelHeight, value);
		}

		private double _weightKg;
		public double WeightKg {
			get => _weightKg;
			set => this.RaiseAndSetIfChanged(ref _weightKg, value);
		}

		private int _wheelCircumference;
		public int WheelCircumference {
			get => _wheelCircumference;
			set => this.RaiseAndSetIfChanged(ref _wheelCircumference, value);
		}

		private string _selectedWorkoutTab;
		public string SelectedWorkoutTab {
			get => _selectedWorkoutTab;
			set => this.RaiseAndSetIfChanged(ref _selectedWorkoutTab, value);
		}

		private bool _showVirtualPowerPanel = true;
		public bool ShowVirtualPowerPanel {
			get => _showVirtualPowerPanel;
			set => this.RaiseAndSetIfChanged(ref _showVirtualPowerPanel, value);
		}

		/// <summary>
		/// Copies the editable settings onto the same Member instance. Avatar, FirstName, LastName
		/// and Username are not copied.
		/// </summary>
		public void Flush() {
			Member.Ftp = Ftp;
			Member.IntervalBeepVolume = IntervalBeepVolume;
			Member.IsCadenceTriggeringPermitted = IsCadenceTriggeringPermitted;
			Member.IsWorkoutTextHidden = IsWorkoutTextHidden;
			Member.IsWorkoutTextSoundMuted = IsWorkoutTextSoundMuted;
			Member.IsMale = IsMale;
			Member.IsMetric = IsMetric;
			Member.IsSoundMuted = !IsIntervalSoundEnabled;
			Member.PowerSmoothingPeriod = PowerSmoothingPeriod;
			Member.TrainerId = TrainerId;
			Member.VideoVolume = VideoVolume;
			Member.RideStatsPanelHeight = RideStatsPanelHeight;
			Member.ShowVirtualPowerPanel = ShowVirtualPowerPanel;
			Member.WeightKg = WeightKg;
			Member.WheelCircumference = WheelCircumference;
			Member.SelectedWorkoutTab = SelectedWorkoutTab;
		}

		/// <summary>
		/// Overwrites every property from Member, raising notifications only for values that
		/// differ, so it can also reload the model after Member's fields change.
		/// </summary>
		public void Refresh() {
			// A blank or whitespace-only AvatarFileId means no avatar and yields null; any other
			// text is wrapped in a new FileId.
			Avatar = string.IsNullOrWhiteSpace(Member.AvatarFileId)
				? null
				: new FileId(Member.AvatarFileId);
			FirstName = Member.FirstName;
			Ftp = Member.Ftp;
			IntervalBeepVolume = Member.IntervalBeepVolume;
			IsCadenceTriggeringPermitted = Member.IsCadenceTriggeringPermitted;
			IsWorkoutTextHidden = Member.IsWorkoutTextHidden;
			IsWorkoutTextSoundMuted = Member.IsWorkoutTextSoundMuted;
			IsMale = Member.IsMale;
			IsMetric = Member.IsMetric;
			IsIntervalSoundEnabled = !Member.IsSoundMuted;
			LastName = Member.LastName;
			PowerSmoothingPeriod = Member.PowerSmoothingPeriod;
			TrainerId = Member.TrainerId;
			Username = Member.Username;
			VideoVolume = Member.VideoVolume;
			RideStatsPanelHeight = Member.RideStatsPanelHeight;
			ShowVirtualPowerPanel = Member.ShowVirtualPowerPanel;
			WeightKg = Member.WeightKg;
			WheelCircumference = Member.WheelCircumference;
			SelectedWorkoutTab = Member.SelectedWorkoutTab;
		}
	}
}
