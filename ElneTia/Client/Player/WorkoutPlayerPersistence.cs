/*
 * Holds a ride's recorded samples and extend intervals in memory, mirrors them to a recorder once
 * one exists, and persists a WorkoutRecord through the unit of work. A new ride gets its record
 * and recorder from EnsureWorkoutRecordFileStarted, which replays everything buffered so far. A
 * resumed ride gets them from InitializeForExistingWorkingRecord. Both lists are locked on each
 * access, and callers observe new samples and save availability through the two subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Player
{
	public class WorkoutPlayerPersistence
	{
		private readonly IWorkoutRecorderFactory _recorderFactory;
		private readonly IUnitOfWork _unitOfWork;

		private IWorkoutRecorder _recorder;
		private string _workoutRecordId;
		private bool _canSaveWorkout;

		private readonly List<IWorkoutData> _workoutData = new List<IWorkoutData>();
		private readonly List<IExtendInterval> _extendIntervals = new List<IExtendInterval>();
		/// <summary>
		/// A BehaviorSubject, so new subscribers get the latest CanSaveWorkout value at once,
		/// starting with false.
		/// </summary>
		private readonly ISubject<bool> _canSaveWorkoutUpdated = new BehaviorSubject<bool>(false);
		/// <summary>
		/// A plain Subject: subscribers only see samples added after they subscribe.
		/// </summary>
		private readonly Subject<IWorkoutData> _workoutDataUpdated = new Subject<IWorkoutData>() ;

		public WorkoutPlayerPersistence(IWorkoutRecorderFactory recorderFactory, IUnitOfWork unitOfWork)
		{
			_recorderFactory = recorderFactory;
			_unitOfWork = unitOfWork;
		}

		public void CloseRecorder()
		{
			_recorder?.Dispose();
			_recorder = null;
		}

		/// <summary>
		/// Created on first read and then kept, so later reads return the same id unless a resumed
		/// record replaces it.
		/// </summary>
		public string WorkoutRecordId => _workoutRecordId ?? (_workoutRecordId = Guid.NewGuid().ToString());
		public WorkoutRecord WorkoutRecord { get; private set; }

		public IWorkoutData[] WorkoutData
		{
			get
			{
				lock (_workoutData)
				{
					return _workoutData.ToArray();
				}
			}
		}

		public void InitializeForExistingWorkingRecord(WorkoutRecordFile file)
		{
			_workoutRecordId = file.WorkoutRecord.Id;
			WorkoutRecord = file.WorkoutRecord;
	
			lock (_workoutData)
			{
				_workoutData.AddRange(file.WorkoutData);
			}

			// kick it back into the sync queue.. go!
			WorkoutRecord.SynchronizationState = SynchronizationState.Finished;
			WorkoutRecord.State = WorkoutRecordClientState.Resuming;
			// Takes the later of one second past the stored Updated time and the current UTC time,
			// so Updated moves forward.
			WorkoutRecord.Updated = DateTimeHelper.Max(WorkoutRecord.Updated.AddSeconds(1), DateTime.UtcNow);

			_recorder = _recorderFactory.CreateRecorder(WorkoutRecord);
		}

		public bool CanSaveWorkout
		{
			get { return _canSaveWorkout; }
			set
			{
				_canSaveWorkout = value;
				_canSaveWorkoutUpdated.OnNext(_canSaveWorkout);
			}
		}

		public IObservable<bool> CanSaveWorkoutUpdated => _canSaveWorkoutUpdated;

		public IObservable<IWorkoutData> WorkoutDataUpdated => _workoutDataUpdated;

		public void Add(WorkoutData data)
		{
			// Without a recorder the sample is only buffered; EnsureWorkoutRecordFileStarted later
			// hands the buffer to the new recorder.
			_recorder?.Record(data);

			lock (_workoutData)
			{
				_workoutData.Add(data);
			}
			// Raised after the lock is released, so subscriber code never runs while the sample
			// list is held.
			_workoutDataUpdated.OnNext(data);
		}

		public void TrimBackToTime(int ticks)
		{
			lock (_workoutData)
			{
				// Drops samples strictly after ticks; the sample at ticks stays. Only the
				// in-memory list changes, not the recorder.
				_workoutData.RemoveAll(wd => wd.Ticks > ticks);
			}
		}

		public bool EnsureWorkoutRecordFileStarted(ISystemInfoProvider sysInfoProvider, int workoutId, int originalFtp, int currentFtp, Client.Domain.Member member, string powerSource, ICourseData[] courseDatas, ICourseIntervalData[] courseIntervalDatas, ClientSupportLevel workoutClientSupportLevel)
		{
			var stateChanged = false;
			// An existing record only has its state set back to Resuming and saved; no recorder is
			// made and false is returned.
			if (WorkoutRecord != null)
			{
				WorkoutRecord.State = WorkoutRecordClientState.Resuming;
				_unitOfWork.Save(WorkoutRecord);
				_unitOfWork.Commit();
			}
			else
			{
				// Both lists are copied under their locks so the record and recorder are built
				// from one snapshot.
				IExtendInterval[] extendIntervals;
				lock (_extendIntervals)
				{
					extendIntervals = _extendIntervals.ToArray();
				}

				IWorkoutData[] dataRecordedSoFar;
				lock (_workoutData)
				{
					dataRecordedSoFar = _workoutData.ToArray();
				}

				WorkoutRecord = _unitOfWork.Create<WorkoutRecord>(x =>
				{
					x.Id = WorkoutRecordId;
					// Any extend interval raises a support level below Partial to Partial; higher
					// levels are kept.
					x.ClientSupportLevel = extendIntervals.Any() && workoutClientSupportLevel < ClientSupportLevel.Partial ? ClientSupportLevel.Partial : workoutClientSupportLevel;
					x.DateTime = DateTime.UtcNow;
					x.Ftp = currentFtp;
					x.OriginalFtp = originalFtp;
					x.IsNew = true;
					x.MemberId = member.Id;
					x.PowerSource = powerSource;
					x.State = WorkoutRecordClientState.Resuming;
					// starting far in the past for a plug and play sync 'fix'
					x.Updated = new DateTime(2000, 1, 1);
					x.VersionApp = sysInfoProvider.PlatformAlias + " " + sysInfoProvider.DisplayableVersion;
					x.VersionOs = sysInfoProvider.Os;
					x.WeightKg = member.WeightKg;
					x.WorkoutId = workoutId;
				});

				_unitOfWork.Save(WorkoutRecord);
				_unitOfWork.Commit();

				_recorder = _recorderFactory.CreateRecorder(WorkoutRecord);
				// Replays the course, extend intervals and every sample buffered before the
				// recorder existed.
				_recorder.Record(courseDatas, courseIntervalDatas, extendIntervals, dataRecordedSoFar);
				stateChanged = true;
			}

			// Set on both paths, which notifies CanSaveWorkoutUpdated subscribers.
			CanSaveWorkout = true;
			return stateChanged;
		}

		public void CommitWorkoutRide(string powerSource, IIntervalData workoutInterval, IExtendInterval[] extendIntervals, bool isRideComplete, ClientSupportLevel workoutClientSupportLevel)
		{
			// Does nothing until a record has been started or resumed.
			if (WorkoutRecord != null)
			{
				IWorkoutData[] dataRecordedSoFar;
				lock (_workoutData)
				{
					dataRecordedSoFar = _workoutData.ToArray();
				}

				WorkoutRecord.UpdateFrom(dataRecordedSoFar, workoutInterval, extendIntervals, isRideComplete, workoutClientSupportLevel);
				WorkoutRecord.PowerSource = powerSource;
				_unitOfWork.Save(WorkoutRecord);
				_unitOfWork.Commit();
			}
		}

		public void Add(IExtendInterval extendInterval)
		{
			_recorder?.Record(extendInterval);
			lock (_extendIntervals)
			{
				_extendIntervals.Add(extendInterval);
			}

			// A recorded extension lifts the saved record to at least Partial support, the same
			// rule used on creation.
			if (WorkoutRecord != null && WorkoutRecord.ClientSupportLevel < ClientSupportLevel.Partial)
			{
				WorkoutRecord.ClientSupportLevel = ClientSupportLevel.Partial;
				_unitOfWork.Save(WorkoutRecord);
				_unitOfWork.Commit();
			}
		}
	}
}
