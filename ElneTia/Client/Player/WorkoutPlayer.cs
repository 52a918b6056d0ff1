/*
 * Plays a workout source as a live ride. While running, a periodic action on the device
 * controller's shared scheduler advances Ticks by one each second and calls Update. Update records
 * a sample with the latest device readings, moves the source to the tick, sets the trainer mode
 * and pushes targets and times to the observers. The source gives targets and intervals, the
 * persistence object keeps the samples and the record file, and the device controller supplies
 * readings and play, pause and intensity requests. Tick, intensity and FTP changes run under
 * _sync. Reaching the course's final tick completes the ride.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Services;
using ElneTia.Utilities;
using Member = ElneTia.Client.Domain.Member;
using Workout = ElneTia.Client.Domain.Workout;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;
using RiderPosition = ElneTia.Devices.Client.Interfaces.Enum.RiderPosition;

namespace ElneTia.Client.Player
{
	/// <summary>
	/// Plays a workout source to the rider: one tick a second on the device scheduler while running,
	/// each tick recorded with the latest readings, the target power sent to the trainer as ERG
	/// unless the rider chose resistance or standard mode.
	/// </summary>
	public class WorkoutPlayer : ReactiveObject, IWorkoutPlayer
	{
		/// <summary>
		/// Source of the record file service, member service, scheduler, system info and listener
		/// accessor.
		/// </summary>
		private readonly WorkoutPlayerFactory _services;
		private readonly Workout _workout;
		private readonly IWorkoutSource _source;
		private readonly WorkoutPlayerPersistence _persistence;
		private readonly Member _member;
		private readonly IScheduler _scheduler;
		/// <summary>
		/// The FTP the ride opened with. It stays fixed and feeds record start and the ramp FTP
		/// calculation.
		/// </summary>
		private readonly int _originalFtp;
		/// <summary>
		/// Starts at the original FTP and changes only in PrepareForRampTestCooldown. FtpFor
		/// combines both values.
		/// </summary>
		private int _currentFtp;
		/// <summary>
		/// Guards Ticks, the persistence samples and the source position against ticks and user
		/// commands interleaving.
		/// </summary>
		private readonly object _sync = new object();
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		/// <summary>
		/// Handle of the periodic tick. It is non-null exactly while running, which is how
		/// IsRunning is decided.
		/// </summary>
		private IDisposable _ticking;
		/// <summary>
		/// The latest readings, stored as they arrive and copied into each recorded sample. They
		/// stay null until a device reports.
		/// </summary>
		private int? _power, _cadence, _heartRate;
		private double? _speed;
		private bool _isCompleting, _isCompleted, _allowAutoStart;

		/// <summary>
		/// Behavior subjects give each new subscriber the latest value at once. Intensity starts at
		/// 100 percent, so the targets equal the course percentages of FTP.
		/// </summary>
		private readonly BehaviorSubject<bool> _isRunningUpdated = new BehaviorSubject<bool>(false);
		private readonly BehaviorSubject<bool> _allowAutoStartUpdated = new BehaviorSubject<bool>(false);
		private readonly BehaviorSubject<int> _intensityUpdated = new BehaviorSubject<int>(100);
		private readonly BehaviorSubject<int> _targetPowerUpdated = new BehaviorSubject<int>(0);
		private readonly BehaviorSubject<int> _totalTimeUpdated = new BehaviorSubject<int>(0);
		private readonly BehaviorSubject<TimeSpan> _intervalTimeUpdated = new BehaviorSubject<TimeSpan>(TimeSpan.Zero);
		private readonly BehaviorSubject<IWorkoutText> _workoutTextUpdated = new BehaviorSubject<IWorkoutText>(WorkoutText.Empty);
		private readonly BehaviorSubject<PedalToPlayOption> _pedalToPlayOptionUpdated = new BehaviorSubject<PedalToPlayOption>(PedalToPlayOption.None);
		/// <summary>
		/// Plain subjects reach only the subscribers present when an event fires.
		/// </summary>
		private readonly Subject<PeakPowerPhaseTarget> _targetPeakPowerPhaseUpdated = new Subject<PeakPowerPhaseTarget>();
		private readonly Subject<WorkoutRecord> _workoutStarted = new Subject<WorkoutRecord>();
		private readonly Subject<WorkoutRecord> _workoutCompleted = new Subject<WorkoutRecord>();
		private readonly Subject<object> _workoutDiscarded = new Subject<object>();

		public WorkoutPlayer(WorkoutPlayerFactory services, Workout workout, IWorkoutSource source, WorkoutPlayerPersistence persistence, int originalFtp)
		{
			_services = services;
			_workout = workout;
			_source = source;
			_persistence = persistence;
			_member = services.MemberService.CurrentMember;
			_scheduler = services.DeviceScheduler.GetSharedEventLooperScheduler();
			// Both FTP values start equal. For a resumed record, the factory passes the FTP the
			// record was ridden with.
			_originalFtp = _currentFtp = originalFtp;
			DeviceController = services.DeviceController;

			CurrentPowerUpdated = DeviceController.PowerUpdated.Select(u => u.Value);
			CurrentCadenceUpdated = DeviceController.CadenceUpdated.Select(u => u.Value);
			CurrentHeartRateUpdated = DeviceController.HeartRateUpdated.Select(u => u.Value);
			CurrentSpeedUpdated = DeviceController.SpeedUpdated.Select(u => u.Value);
			CurrentPedalForceAngleSummaryUpdated = DeviceController.PedalForceAngleUpdated.Select(u => u.Value);
			CurrentPedalPowerRightBalanceUpdated = DeviceController.PedalPowerRightBalanceUpdated.Select(u => u.Value);
			CurrentRiderPositionUpdated = DeviceController.RiderPositionUpdated.Select(u => u.Value);
			// Power is smoothed over the member's smoothing period in seconds. With no member, the
			// period is zero.
			CurrentSmoothedPowerUpdated = CurrentPowerUpdated.SmoothValues(() => _scheduler.Now, () => TimeSpan.FromSeconds(_member?.PowerSmoothingPeriod ?? 0));

			_subscriptions.Add(CurrentPowerUpdated.Subscribe(v => _power = v));
			_subscriptions.Add(CurrentHeartRateUpdated.Subscribe(v => _heartRate = v));
			_subscriptions.Add(CurrentSpeedUpdated.Subscribe(v => _speed = v));
			// Pedaling again after the cadence was gone starts the ride, where the player and the
			// member allow it.
			_subscriptions.Add(CurrentCadenceUpdated.Subscribe(v =>
			{
				// A null cadence compares as not greater than zero. So the first positive reading
				// after null or zero counts as starting to pedal, and later positive readings do
				// not retrigger Start.
				var wasPedaling = _cadence > 0;
				_cadence = v;
				if (!wasPedaling && v > 0 && AllowAutoStart && PedalToPlayOption != PedalToPlayOption.None && _member?.IsCadenceTriggeringPermitted == true)
					Start();
			}));
			// StartWith sets the option at construction, and every registration change recomputes
			// it from the devices now present.
			_subscriptions.Add(DeviceController.DeviceRegistrationChanged.Select(_ => 0).StartWith(0).Subscribe(_ =>
				_pedalToPlayOptionUpdated.OnNext(DeviceController.HasPedalToPlayCapableDevices() ? PedalToPlayOption.Startable : PedalToPlayOption.None)));
			// An in-ride spindown calibration pauses the ride and resumes it when done.
			_subscriptions.Add(DeviceController.IsSpindownCalibratingChanged.Subscribe(calibrating =>
			{
				// Only a running ride is paused, and only a ride paused this way is restarted when
				// calibration ends.
				if (calibrating && IsRunning)
				{
					Pause();
					IsPausedBySpindown = true;
				}
				else if (!calibrating && IsPausedBySpindown)
				{
					IsPausedBySpindown = false;
					Start();
				}
			}));
			_subscriptions.Add(DeviceController.PlayPauseToggleRequested.Subscribe(_ => { if (IsRunning) Pause(); else Start(); }));
			_subscriptions.Add(DeviceController.PlayRequested.Subscribe(_ => Start()));
			_subscriptions.Add(DeviceController.PauseRequested.Subscribe(_ => Pause()));
			// The change is relative to the current intensity: 100 with a change of 5 sets 105.
			_subscriptions.Add(DeviceController.IntensityChangeRequested.Subscribe(change => SetIntensity(Intensity + change)));

			// A resumed ride goes on from its last recorded tick.
			Ticks = _persistence.WorkoutData.LastOrDefault()?.Ticks ?? 0;
			// The constructor sets the position and targets for the starting tick without
			// recording a sample. For example, a ride resumed at tick 120 shows tick 120's target
			// but adds nothing until it runs.
			lock (_sync)
			{
				Update(false);
			}
		}

		public int WorkoutId => _source.WorkoutId;
		public string WorkoutName => _source.WorkoutName;
		public bool IsRampTest => _workout.IsRampTest;
		public IObservable<WorkoutCourseData> CurrentCourseObservable => _source.CurrentCourseObservable;
		public WorkoutCourseData CurrentCourse => _source.CurrentCourse;
		/// <summary>
		/// A new policy object is built on each read, so it reflects the current FTP.
		/// </summary>
		public FtpPolicy FtpFor => new FtpPolicy(_originalFtp, _currentFtp);
		public bool CanSaveWorkout => _persistence.CanSaveWorkout;
		public PedalToPlayOption PedalToPlayOption => _pedalToPlayOptionUpdated.Value;
		public IDeviceController DeviceController { get; }
		public IWorkoutData[] WorkoutData => _persistence.WorkoutData;
		public int Intensity => _intensityUpdated.Value;
		public WorkoutRecord WorkoutRecord => _persistence.WorkoutRecord;
		public IIntervalData CurrentInterval => _source.CurrentInterval;
		public IIntervalData NextInterval => _source.NextInterval;
		public bool IsInWarmup => _source.IsInWarmup;
		public bool IsInCooldown => _source.IsInCooldown;
		public int Ticks { get; private set; }
		/// <summary>
		/// Running means a periodic tick is scheduled. Pause clears it.
		/// </summary>
		public bool IsRunning => _ticking != null;
		public bool IsStarting { get; set; }
		public bool IsStarted { get; private set; }
		/// <summary>
		/// This player never counts down or pauses for pedaling, so both values are fixed at false.
		/// </summary>
		public bool IsCountingDown => false;
		public bool IsPausedByPedaling => false;
		public bool IsPausedBySpindown { get; private set; }
		public bool AllowStart { get; set; }
		public Func<Task<bool>> PermitStart { get; set; }

		/// <summary>
		/// Every assignment is published, even one that repeats the current value.
		/// </summary>
		public bool AllowAutoStart
		{
			get => _allowAutoStart;
			set
			{
				_allowAutoStart = value;
				_allowAutoStartUpdated.OnNext(value);
			}
		}

		public bool IsCompleting
		{
			get => _isCompleting;
			// Property change is raised only when the value actually changes.
			private set => this.RaiseAndSetIfChanged(ref _isCompleting, value);
		}

		public bool IsCompleted
		{
			get => _isCompleted;
			private set => this.RaiseAndSetIfChanged(ref _isCompleted, value);
		}

		public IObservable<bool> CanExtendInterval => _source.CanExtendInterval;
		public IObservable<bool> CanUndoExtendInterval => _source.CanUndoExtendInterval;
		public IObservable<bool> AllowAutoStartUpdated => _allowAutoStartUpdated;
		public IObservable<bool> CanSaveWorkoutUpdated => _persistence.CanSaveWorkoutUpdated;
		public IObservable<PedalToPlayOption> PedalToPlayOptionUpdated => _pedalToPlayOptionUpdated;
		public IObservable<int?> CurrentCadenceUpdated { get; }
		public IObservable<int?> CurrentHeartRateUpdated { get; }
		public IObservable<int?> CurrentPowerUpdated { get; }
		public IObservable<int?> CurrentSmoothedPowerUpdated { get; }
		public IObservable<double?> CurrentSpeedUpdated { get; }
		public IObservable<PedalForceAngleSummary> CurrentPedalForceAngleSummaryUpdated { get; }
		public IObservable<double?> CurrentPedalPowerRightBalanceUpdated { get; }
		public IObservable<RiderPosition?> CurrentRiderPositionUpdated { get; }
		public IObservable<int> TargetPowerUpdated => _targetPowerUpdated;
		public IObservable<PeakPowerPhaseTarget> TargetPeakPowerPhaseUpdated => _targetPeakPowerPhaseUpdated;
		public IObservable<int> IntensityUpdated => _intensityUpdated;
		public IObservable<bool> IsCountingDownUpdated => Observable.Return(false);
		public IObservable<bool> IsRunningUpdated => _isRunningUpdated;
		public IObservable<TimeSpan> IntervalTimeUpdated => _intervalTimeUpdated;
		public IObservable<int> TotalTimeUpdated => _totalTimeUpdated;
		public IObservable<IWorkoutText> WorkoutTextUpdated => _workoutTextUpdated;
		public IObservable<WorkoutRecord> WorkoutStarted => _workoutStarted;
		public IObservable<WorkoutRecord> WorkoutCompleted => _workoutCompleted;
		public IObservable<object> WorkoutDiscarded => _workoutDiscarded;
		public IObservable<IWorkoutData> WorkoutDataUpdated => _persistence.WorkoutDataUpdated;
		public IObservable<IIntervalData> WorkoutIntervalDataUpdated => _source.WorkoutIntervalDataUpdated;
		public IObservable<IIntervalData> CurrentIntervalDataUpdated => _source.CurrentIntervalDataUpdated;
		public IObservable<IIntervalData> LastIntervalDataUpdated => _source.LastCurrentIntervalCompleted;

		/// <summary>
		/// The start task is not awaited, so callers return before PermitStart finishes.
		/// </summary>
		public void Start() => StartAsync();

		private async Task StartAsync()
		{
			// A first check before the await. The same state is checked again under the lock,
			// because it can change while PermitStart runs.
			if (!AllowStart || IsRunning || IsStarting || IsCompleting || IsCompleted)
				return;

			// While set, a second Start returns at the check above instead of asking for
			// permission twice.
			IsStarting = true;
			// With no PermitStart, starting is always permitted.
			var permitted = PermitStart == null || await PermitStart();
			IsStarting = false;
			if (!permitted)
				return;

			lock (_sync)
			{
				if (IsRunning || IsCompleting || IsCompleted)
					return;

				// Runs on the first start only. Later starts after a pause just resume ticking.
				if (!IsStarted)
				{
					// Tells the source the ride has begun as the player marks itself started.
					IsStarted = _source.WorkoutHasStarted = true;
					// A new ride records its first sample at tick zero.
					if (_persistence.WorkoutData.Length == 0)
						Update(true);
					// May not start the record yet if the course is not complete. In that case,
					// Tick keeps trying.
					EnsureRecordStarted();
					_workoutStarted.OnNext(WorkoutRecord);
				}

				// The first Tick comes one second after start, so tick 0 is recorded here and tick
				// 1 by the first Tick.
				_ticking = _scheduler.SchedulePeriodic(TimeSpan.FromSeconds(1), Tick);
			}

			// Published outside the lock, so subscribers do not run while holding _sync.
			_isRunningUpdated.OnNext(true);
		}

		public void Pause()
		{
			lock (_sync)
			{
				// Stops future ticks. A tick already under way sees IsRunning false and returns.
				_ticking?.Dispose();
				_ticking = null;
			}

			_isRunningUpdated.OnNext(false);
		}

		public void SetIntensity(int intensity)
		{
			lock (_sync)
			{
				// The new intensity is published before Update, so Watts already uses it for the
				// target sent to the trainer.
				_intensityUpdated.OnNext(intensity);
				Update(false);
			}
		}

		public void ChangeTicks(int ticks)
		{
			lock (_sync)
			{
				// Samples after the target tick are trimmed first, and the source is rewound
				// against the trimmed samples. Without that order, the source would rebuild its
				// position from samples that no longer exist.
				_persistence.TrimBackToTime(ticks);
				Ticks = ticks;
				_source.RewindToPosition(_persistence.WorkoutData);
				Update(false);
			}
		}

		public void ExtendCurrentInterval(int durationInSeconds)
		{
			lock (_sync)
			{
				// Null when the source does not extend. The targets are refreshed either way.
				var extendInterval = _source.ExtendCurrentInterval(Ticks, durationInSeconds, _persistence.WorkoutData);
				if (extendInterval != null)
					_persistence.Add(extendInterval);
				Update(false);
			}
		}

		public void UndoLastExtendInterval()
		{
			lock (_sync)
			{
				// A null result from the source is treated as no actions.
				foreach (var action in _source.UndoLastExtendInterval(Ticks, _persistence.WorkoutData) ?? new IExtendInterval[0])
					_persistence.Add(action);
				Update(false);
			}
		}

		/// <summary>
		/// Uses the original FTP and all samples recorded so far.
		/// </summary>
		public int CalculateNewFtpFromCurrentEffort() => Calculations.CalculateFtpFromRampTest(_originalFtp, _persistence.WorkoutData);

		public void PrepareForRampTestCooldown(int acceptedFtp)
		{
			lock (_sync)
			{
				// Set before trimming and Update, so the cooldown and the targets sent use the
				// accepted FTP through FtpFor.
				_currentFtp = acceptedFtp;
				(_source as RampWorkoutSource)?.TrimWorkoutForCooldown(Ticks, acceptedFtp, _persistence.WorkoutData);
				Update(false);
			}
		}

		/// <summary>
		/// Saves the record and its file, hands the ride to the completing listeners in order of
		/// priority, then announces the completed record.
		/// </summary>
		public async Task CompleteWorkoutAsync()
		{
			// The check runs without the lock. The IsCompleting flag set next keeps a second call
			// from committing twice.
			if (IsCompleting || IsCompleted)
				return;

			IsCompleting = true;
			// Pausing first stops ticks from adding samples after the ride is committed.
			Pause();
			WorkoutRecord record;
			lock (_sync)
			{
				// Commits the ride with the power device's name, the workout interval and the
				// extensions, then closes the recorder.
				_persistence.CommitWorkoutRide(PowerSource, _source.WorkoutInterval, _source.ExtendIntervals, true, _source.WorkoutClientSupportLevel);
				_persistence.CloseRecorder();
				record = _persistence.WorkoutRecord;
			}

			// Writes the intervals ridden into the record's file, which the upload reads.
			var intervals = (record == null ? null : _services.RecordFileService.ProcessIntervals(record)?.IntervalData) ?? new IIntervalData[0];
			// Listeners are awaited one at a time in ascending Priority, each with the same record
			// and intervals. With no record, they get an empty interval array.
			foreach (var listener in _services.Accessor.GetAll<IWorkoutCompletingListener>().OrderBy(l => l.Priority))
				await listener.OnWorkoutCompleting(record, intervals);

			IsCompleting = false;
			// Marked completed only after every listener has finished.
			IsCompleted = true;
			_workoutCompleted.OnNext(record);
		}

		/// <summary>
		/// Stops the ride and its recording; the ride view marks a started record deleted.
		/// </summary>
		public Task DiscardWorkoutAsync()
		{
			// Pausing before closing keeps a tick from adding a sample to a closed recorder.
			Pause();
			lock (_sync)
			{
				_persistence.CloseRecorder();
			}

			// The player itself is sent as the event value.
			_workoutDiscarded.OnNext(this);
			return Task.FromResult(true);
		}

		public void Dispose()
		{
			// Ticking stops and device subscriptions end before the recorder closes.
			Pause();
			_subscriptions.Dispose();
			lock (_sync)
			{
				_persistence.CloseRecorder();
			}
		}

		/// <summary>
		/// The name of the first registered power device, or null when there is none.
		/// </summary>
		private string PowerSource => DeviceController.GetDevices<IPowerDevice>().FirstOrDefault()?.Name;

		private void Tick()
		{
			bool finished;
			lock (_sync)
			{
				// A tick queued before Pause can still arrive, and it must not advance the ride.
				if (!IsRunning)
					return;

				// The tick advances before the sample is recorded, so the sample carries the new
				// tick.
				Ticks++;
				Update(true);
				// Until the record can be saved, each tick tries again to start it. So it starts
				// on the first tick at which the course is complete.
				if (!CanSaveWorkout)
					EnsureRecordStarted();
				// Completion follows the course end. For example, with a 600-tick course the tick
				// that reaches 600 finishes the ride.
				finished = CurrentCourse.IsFinalTickOrLater(Ticks);
			}

			// Completion runs outside the lock because it takes _sync itself. Its task is not
			// awaited.
			if (finished)
				CompleteWorkoutAsync();
		}

		/// <summary>
		/// The record and its file are started once the course is known in full (a ramp test's only
		/// at its cooldown), with the samples gathered so far.
		/// </summary>
		private void EnsureRecordStarted()
		{
			// Null until the source knows the whole course. The two items are the course points
			// and intervals passed to the record file.
			var course = _source.GetCourseInformationIfComplete();
			if (course != null)
				_persistence.EnsureWorkoutRecordFileStarted(_services.SystemInfoProvider, WorkoutId, _originalFtp, _currentFtp, _member, PowerSource, course.Item1, course.Item2, _source.WorkoutClientSupportLevel);
		}

		/// <summary>
		/// Brings everything to the current tick: a sample when recording, the interval position, the
		/// target power to the trainer and the observers.
		/// </summary>
		private void Update(bool record)
		{
			// First is the target percent at the start of this tick and Last is the target percent
			// for now. Watts turns each into watts at the current FTP and intensity.
			var percent = _source.TargetPowerPercent(Ticks);
			var targetPower = Watts(percent.Last());
			if (record)
			{
				var data = new Shared.Services.Domain.WorkoutData
				{
					Ticks = Ticks, Power = _power, Cadence = _cadence, HeartRate = _heartRate, Speed = _speed,
					Intensity = Intensity, TargetPower = targetPower, StartTargetPower = Watts(percent.First()),
				};
				_persistence.Add(data);
				// The source sees each sample only after persistence has stored it.
				_source.ProcessNext(data);
			}

			// The position is updated even when nothing is recorded, so jumps and intensity
			// changes show at once.
			_source.UpdatePosition(Ticks, _persistence.WorkoutData);
			SendTargetPower(targetPower, percent.Last());
			_targetPowerUpdated.OnNext(targetPower);
			_totalTimeUpdated.OnNext(Ticks);
			// Seconds left in the current interval, never below zero. For example, an end of 300
			// at tick 240 gives 60 seconds, and with no interval it gives 0.
			_intervalTimeUpdated.OnNext(TimeSpan.FromSeconds(Math.Max(0, (CurrentInterval?.End ?? Ticks) - Ticks)));
			_workoutTextUpdated.OnNext(_source.Text(Ticks));
			_targetPeakPowerPhaseUpdated.OnNext(_source.PeakPowerPhaseTarget(Ticks));
		}

		/// <summary>
		/// Course percent at the intensity in percent, e.g. 50 % of FTP 200 at intensity 110 is 110 W.
		/// </summary>
		private int Watts(double percent) => (int)Math.Round(percent * FtpFor.CourseData() * Intensity / 10000);

		/// <summary>
		/// A mode the file sets at this tick wins; otherwise ERG follows the target unless the rider
		/// chose resistance or standard mode.
		/// </summary>
		private void SendTargetPower(int targetPower, double percent)
		{
			// The trainer mode the file sets for this tick, or null when it sets none.
			var fileMode = _source.ModeData(Ticks);
			// A file mode other than ERG is applied as it stands, without a target power.
			if (fileMode != null && !(fileMode is IErgMode))
			{
				DeviceController.TrainerMode = fileMode;
				return;
			}

			// A resistance or standard mode already set on the trainer is left alone when the file
			// names no mode.
			if (fileMode == null && (DeviceController.TrainerMode is IResistanceMode || DeviceController.TrainerMode is IStandardMode))
				return;

			// The power match offset is added and negatives are clamped to 0 before the cast. For
			// example, a target of 200 with an offset of -10 sends 190.
			DeviceController.TrainerMode = new ErgMode((ushort)Math.Max(0, targetPower + DeviceController.CalculatePowerMatchOffset(targetPower, percent)));
		}
	}
}
