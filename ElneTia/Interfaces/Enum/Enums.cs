namespace ElneTia.Interfaces.Enum
{
	public enum AppState
	{
		Normal,
		Closing,
		LoggingOut,
		Unknown,
		Loading,
		MetricsUpdate,
		Profile
	}

	/// <summary>
	/// Explicit values, so members must not be renumbered; callers compare levels by order.
	/// </summary>
	public enum ClientSupportLevel
	{
		Default = 0,
		RampTest = 1,
		ExtendIntervalsAdded = 2,
		Partial = 3,
		NotSupported = 4,
		Outside = 5
	}

	public enum OsState
	{
		Windows,
		Mac,
		iOS,
		Unknown
	}

	/// <summary>
	/// Values are ids and are not in order; Unknown = -1 marks a missing phase.
	/// </summary>
	public enum PlanCategoryPhase
	{
		Unknown = -1,
		Archive = 11,
		Base = 12,
		Build = 20,
		Specialty = 17,
		// Phases the desktop plan screens name; no stored category carries these ids.
		Recovery = -2,
		Peak = -3
	}

	/// <summary>
	/// Values are ids; None = 0 is the default.
	/// </summary>
	public enum PlanCategorySpecialty
	{
		None = 0,
		RoadRacer = 18,
		Triathlete = 44,
		OffRoad = 49,
		Enthusiast = 23
	}

	/// <summary>
	/// Logical folders mapped to platform paths.
	/// </summary>
	public enum SpecialFolder
	{
		Avatars,
		MyDocuments,
		Database,
		WorkoutImage,
		Workouts,
		WorkoutRecords
	}

	public enum SynchronizationState
	{
		Initialized,
		Synchronized,
		Error,
		Unknown,
		Create,
		SyncPending,
		NeedsPushing,
		Finished
	}

	public enum TeamAccess
	{
		Public,
		Private
	}

	public enum TeamInviteStatus
	{
		Pending,
		Accepted
	}

	public enum TeamMembershipAccess
	{
		Open,
		RequestAccess,
		InviteOnly
	}

	public enum TeamMembershipStatus
	{
		NotMember,
		Member,
		PendingRequest,
		DeniedRequest,
		PendingInvite
	}

	public enum TeamRequestStatus
	{
		Pending,
		Approved,
		Denied
	}

	public enum TeamRideFeed
	{
		All,
		Team
	}

	public enum Units
	{
		Metric,
		USStandard
	}

	/// <summary>
	/// Initialized = 99 stays apart from the working states 0 to 5.
	/// </summary>
	public enum WorkoutRecordClientState
	{
		Stable = 0,
		Pending = 1,
		Unknown = 2,
		Complete = 3,
		Unfinished = 4,
		Resuming = 5,
		Initialized = 99
	}

	/// <summary>
	/// Ordered from lowest to highest intensity; the order follows the declaration.
	/// </summary>
	public enum Zone
	{
		ActiveRecovery,
		Endurance,
		Tempo,
		SweetSpot,
		Threshold,
		Vo2Max,
		Anaerobic,
		Sprint
	}
}
