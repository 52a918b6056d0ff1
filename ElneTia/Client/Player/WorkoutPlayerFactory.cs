/*
 * Creates workout players and gives them, through its internal properties, the services they read.
 * Both Create methods close the ride service's current player first. Open then builds a reader for
 * the workout, a ramp or plain source with a fresh interval tracker at the given FTP, and a
 * persistence object. A resumed record's file fills the persistence and the source before the
 * player is built, so the player's constructor resumes at the last recorded tick. The new player
 * is then registered with the ride service under the persistence's record id.
 */
using System;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using Workout = ElneTia.Client.Domain.Workout;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Player
{
	/// <summary>
	/// Builds a player over the workout's file (a ramp test over its generated ramp) and makes it the
	/// ride service's current player, closing the one before.
	/// </summary>
	public class WorkoutPlayerFactory : IWorkoutPlayerFactory
	{
		private readonly IWorkoutFileReaderFactory _fileReaderFactory;
		private readonly IUnitOfWork _unitOfWork;
		private readonly RideService _rideService;

		public WorkoutPlayerFactory(IWorkoutFileReaderFactory fileReaderFactory, IWorkoutRecordFileService recordFileService, IUnitOfWork unitOfWork,
			IMemberService memberService, IDeviceController deviceController, IDeviceScheduler deviceScheduler,
			ISystemInfoProvider systemInfoProvider, IAccessor accessor, RideService rideService)
		{
			// Every dependency is required, and a null one fails at construction.
			_fileReaderFactory = fileReaderFactory ?? throw new ArgumentNullException(nameof(fileReaderFactory));
			_unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
			_rideService = rideService ?? throw new ArgumentNullException(nameof(rideService));
			RecordFileService = recordFileService ?? throw new ArgumentNullException(nameof(recordFileService));
			MemberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
			DeviceController = deviceController ?? throw new ArgumentNullException(nameof(deviceController));
			DeviceScheduler = deviceScheduler ?? throw new ArgumentNullException(nameof(deviceScheduler));
			SystemInfoProvider = systemInfoProvider ?? throw new ArgumentNullException(nameof(systemInfoProvider));
			Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
		}

		/// <summary>
		/// Read by WorkoutPlayer through the factory it receives.
		/// </summary>
		internal IWorkoutRecordFileService RecordFileService { get; }
		internal IMemberService MemberService { get; }
		internal IDeviceController DeviceController { get; }
		internal IDeviceScheduler DeviceScheduler { get; }
		internal ISystemInfoProvider SystemInfoProvider { get; }
		internal IAccessor Accessor { get; }

		public IWorkoutPlayer Create(Workout workout)
		{
			_rideService.CloseCurrentPlayer();
			// A new ride starts at the member's current FTP, with no recorded data.
			return Open(workout, MemberService.CurrentMember.Ftp, null);
		}

		/// <summary>
		/// Resumes the record: its recorded course, extensions and samples, at the FTP it was ridden
		/// with.
		/// </summary>
		public IWorkoutPlayer Create(WorkoutRecord workoutRecord)
		{
			// Closed first: an open player of this record holds its file.
			_rideService.CloseCurrentPlayer();
			// The record must carry a workout id, and that workout is loaded to build the source.
			var workout = _unitOfWork.GetById<Workout, int>(workoutRecord.WorkoutId.Value);
			// Uses the record's original FTP, so the targets match those the ride was started
			// with.
			return Open(workout, workoutRecord.OriginalFtp, RecordFileService.Read(workoutRecord));
		}

		private IWorkoutPlayer Open(Workout workout, int ftp, WorkoutRecordFile file)
		{
			var reader = _fileReaderFactory.Read(workout);
			// Each source gets its own trackers, so no interval statistics carry over between
			// players.
			var statsTracker = new IntervalStatsTracker(new ActiveIntervalTracker());
			IWorkoutSource source = workout.IsRampTest
				? (IWorkoutSource)new RampWorkoutSource(reader, statsTracker, ftp)
				: new WorkoutSource(reader, statsTracker, ftp);
			var persistence = new WorkoutPlayerPersistence(RecordFileService, _unitOfWork);
			if (file != null)
			{
				// Persistence takes the recorded samples first, then the source repositions from
				// the same file.
				persistence.InitializeForExistingWorkingRecord(file);
				source.StartWithExistingRideData(file);
			}

			var player = new WorkoutPlayer(this, workout, source, persistence, ftp);
			// Registered with the ride service after construction, so the ride service holds only
			// a fully built player.
			_rideService.Open(player, persistence.WorkoutRecordId);
			return player;
		}
	}
}
