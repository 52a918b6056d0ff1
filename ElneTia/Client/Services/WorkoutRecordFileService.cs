/*
 * Stores each workout record as an append-only data file in a file store, plus a chart image and,
 * for outside rides, a downloaded map image. Reads replay the persisted entries and rebuild a
 * consistent set of workout samples, intervals and course data. Full rewrites go through a
 * temporary ".new" file or a ".bak" backup so a failed write can be recovered. Every file
 * operation on a record takes a per-record lock. A Recorder keeps that lock for its whole
 * lifetime, so reads and rewrites of a record conflict with an open recorder. Image lookups are
 * exposed as an observable that is updated when a map download finishes and re-emitted on
 * image-change events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Extensions;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;
using ElneTia.Utilities;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Services
{
	/// <summary>
	/// Serves as the file service, the reader and the recorder factory, so recorders and readers
	/// share one lock manager and one set of in-flight downloads.
	/// </summary>
	public class WorkoutRecordFileService : IWorkoutRecordFileService, IWorkoutRecordFileReader, IWorkoutRecorderFactory
	{
		#region Fields

		private readonly IMessageBus _bus;
		private readonly IFakeIntervalService _fakeIntervalService;
		private readonly IFileStore _fileStore;
		private readonly FileLogWriter _logWriter;
		private readonly IMasterPersistor _persistor;

		/// <summary>
		/// Locks are keyed by the workout record Id, so two WorkoutRecord instances with the same
		/// Id contend for the same lock.
		/// </summary>
		private readonly LockManager _lockManager = new LockManager();

		private readonly IHttpClient _httpClient;
		/// <summary>
		/// Maps a download URI to its running task so concurrent requests for the same image share
		/// one HTTP call. The dictionary is also the monitor that guards itself.
		/// </summary>
		private readonly Dictionary<string, Task> _outsideRideImageDownloads = new Dictionary<string, Task>();
		private readonly IFilePathProvider _filePathProvider;

		#endregion

		#region Constructors

		/// <summary>
		/// The file logger is only used to build the FileLogWriter, so it is null-checked up front
		/// rather than stored.
		/// </summary>
		public WorkoutRecordFileService(IMessageBus bus, IFakeIntervalService fakeIntervalService, IFileLogger fileLogger, IFileStore fileStore, IMasterPersistor persistor, IHttpClient httpClient, IFilePathProvider filePathProvider)
		{
			if (fileLogger == null)
				throw new ArgumentNullException(nameof(fileLogger));

			_bus = bus ?? throw new ArgumentNullException(nameof(bus));

			_logWriter = new FileLogWriter(fileLogger, GetType());

			_fakeIntervalService = fakeIntervalService ?? throw new ArgumentNullException(nameof(fakeIntervalService));
			_fileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
			_persistor = persistor ?? throw  new ArgumentNullException(nameof(persistor));
			_httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
			_filePathProvider = filePathProvider ?? throw new ArgumentNullException(nameof(filePathProvider));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Takes the per-record lock and returns it as a disposable. An InvalidOperationException
		/// from the lock manager is logged with the caller's name and rethrown wrapped in a message
		/// that blames an outstanding recorder. Callers hold the result in a using block, so the
		/// lock is released when the operation ends.
		/// </summary>
		private IDisposable Lock(WorkoutRecord workoutRecord, bool throwUntilReleased = false, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
		{
			try
			{
				return _lockManager.Lock(workoutRecord.Id, new LockOptions { ThrowUntilReleased = throwUntilReleased });
			}
			catch (InvalidOperationException ex)
			{
				_logWriter.WriteLine(callerName + " failure due to lock on '" + workoutRecord.Id + "'");
				throw new InvalidOperationException("Unable to perform file operations on WorkoutRecord[" + workoutRecord.Id + "] while an outstanding recorder exists.", ex);
			}
		}

		public void AddMissingIntervals(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			using (Lock(workoutRecord, callerName: nameof(AddMissingIntervals)))
			{
				_logWriter.WriteLine(nameof(AddMissingIntervals) + " WorkoutRecord[" + workoutRecord.Id + "]");

				// Returns early when the data file is absent. ReadUnprotected may itself append
				// generated course intervals before this point.
				var existing = ReadUnprotected(workoutRecord);
				if (existing == null)
					return;

				// Appends every non-fake course interval that has no recorded interval with the
				// same Start, End and Name. For example, a course interval 0–300 "Warmup" with no
				// matching interval gets an empty IntervalData appended. The file is closed after
				// the loop so the appends are flushed.
				var fileId = existing.Id;
				foreach (var missing in existing.CourseIntervalData
					.Where(x => !x.IsFake && !existing.IntervalData.Any(y => y.Start == x.Start && y.End == x.End && y.Name == x.Name)))
				{
					_persistor.Write(fileId, IntervalData.From(missing));
				}
				Close(fileId);
			}
		}

		public IWorkoutRecorder CreateRecorder(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			// The Recorder constructor takes the record lock and keeps it, so a second
			// CreateRecorder call for the same record, or a read while recording, fails until the
			// first recorder is disposed.
			return new Recorder(this, workoutRecord);
		}

		private IFileId BackUp(IFileId fileId)
		{
			FileId backUpFileId;
			// Picks a random 7-character suffix, for example "data.Ab3xK9q.bak", and retries until
			// the name is unused, so an earlier backup is never overwritten. The original is then
			// moved away, leaving nothing at fileId.
			do
			{
				backUpFileId = new FileId(fileId.Container, fileId.Name + "." + RandomGenerator.AlphaNumeric(7) + ".bak");
			} while (_fileStore.FileExists(backUpFileId));

			Move(fileId, backUpFileId);
			return backUpFileId;
		}

		public bool Delete(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			using (Lock(workoutRecord, callerName: nameof(Delete)))
			{
				// Deleting does not destroy data. The file is moved to a unique ".bak" name, and
				// false means there was no data file to move.
				var fileId = workoutRecord.GetDataFileId();
				if (!_fileStore.FileExists(fileId))
					return false;

				BackUp(fileId);
				return true;
			}
		}

		private void Move(IFileId source, IFileId destination)
		{
			// Move is a copy followed by a delete. If the copy throws, the source stays in place.
			_fileStore.Copy(source, destination, overwrite: true); // allowing overwrite for corrupt
			_fileStore.Delete(source);
		}

		public IWorkoutRecordData ProcessIntervals(WorkoutRecord workoutRecord)
		{
			using (Lock(workoutRecord, callerName: nameof(ProcessIntervals)))
			{
				// A read failure is logged and reported as null, the same result as a missing
				// file, so callers cannot tell the two apart.
				WorkoutRecordFile file;
				try
				{
					file = ReadUnprotected(workoutRecord);
				}
				catch (Exception ex)
				{
					_logWriter.WriteLine(string.Format("Unable to read file for WorkoutRecord[{0}]{1}{2}", workoutRecord.Id, Environment.NewLine, ex));
					return null;
				}

				if (file == null)
					return null;

				var fileId = file.Id;
				IFileId backUpFileId = null;
				try
				{
					// The original is moved to a backup first. Write below then appends into an
					// empty file at fileId instead of after the old entries.
					backUpFileId = BackUp(fileId);

					// The course intervals are copied into fresh IntervalData objects, which
					// IntervalProcessor.Process fills in from the workout samples using the
					// FTP-based settings. Fake ones are dropped before saving.
					var baseIntervalData = file.CourseIntervalData.Select(x => IntervalData.From(x)).ToArray();

					IntervalProcessor.Process(baseIntervalData, file.WorkoutData, file.WorkoutRecord.FtpFor().IntervalProcessing());

					var processedIntervals = baseIntervalData
						.Where(x => !x.IsFake)
						.ToArray();

					// Only the interval list is replaced. Workout, course and extend data are
					// carried over unchanged. The backup is left in place after a successful
					// rewrite.
					var updatedFile = new WorkoutRecordFile(file.WorkoutRecord, file.WorkoutData, processedIntervals, file.CourseData, file.CourseIntervalData, file.ExtendIntervalData);
					Write(fileId, updatedFile);

					return updatedFile;
				}
				catch (Exception ex)
				{
					_logWriter.WriteLine(string.Format("{0} failed for WorkoutRecord[{1}]{2}{3}", nameof(ProcessIntervals), workoutRecord.Id, Environment.NewLine, ex));
					// On failure the partly written file is closed, and the backup is moved back
					// over it (Move allows overwrite) before the exception is rethrown.
					Close(fileId);
					if (backUpFileId != null)
						Move(backUpFileId, fileId);
					throw;
				}
			}
		}

		public WorkoutRecordFile Read(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			using (Lock(workoutRecord, callerName: nameof(Read)))
				return ReadUnprotected(workoutRecord);
		}

		/// <summary>
		/// Sorts deserialized entries by type, repairs and deduplicates them, and applies extend
		/// intervals. It never writes. The result flags when generated course intervals should be
		/// persisted. A failure while enumerating is logged with the approximate line count, and
		/// the entries read so far are still used.
		/// </summary>
		public static WorkoutRecordFileReadResult XReadUnprotectedInternal(IEnumerable<object> deserializedLines, IFakeIntervalService _fakeIntervalService, Action<string> log = null)
		{
			var listWorkoutData = new List<WorkoutData>();
			var listIntervalData = new List<IntervalData>();
			var listCourseData = new List<CourseData>();
			var listCourseIntervalData = new List<CourseIntervalData>();
			var listExtendIntervalData = new List<ExtendInterval>();
			var lineCount = 0;

			// Process Serialized Data into types collections
			try
			{
				foreach (var line in deserializedLines)
				{
					lineCount++;

					switch (line)
					{
						case WorkoutData wd:
							// even though legacy file format was written append-only,
							// some invalid files were written with duplicate data and even
							// data time traveling backwards.

							// ignores duplicate data
							var lastItem = listWorkoutData.LastOrDefault();
							// Keeps workout samples strictly increasing in Ticks. For example,
							// samples at ticks 1, 2 and 3 followed by a sample at 2 leave only [1]
							// before the new 2 is added, giving [1, 2], so later samples replace
							// earlier ones at or after the same time.
							if (lastItem?.Ticks != null && lastItem.Ticks >= wd.Ticks)
							{
								// remove any future data
								listWorkoutData = listWorkoutData.TakeWhile(x => x.Ticks < wd.Ticks).ToList();
							}

							listWorkoutData.Add(wd);
							break;
						case IntervalData id:
							listIntervalData.Add(id);
							break;
						case CourseData cd:
							listCourseData.Add(cd);
							break;
						case CourseIntervalData cid:
							listCourseIntervalData.Add(cid);
							break;
						case ExtendInterval ei:
							listExtendIntervalData.Add(ei);
							break;
						default:
							// Entries of any other type are logged and skipped instead of failing
							// the read.
							log?.Invoke("Unrecognized type found in workout file " + line?.GetType().AssemblyQualifiedName);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				log?.Invoke(string.Format("Failed reading file at or around line {0}{1}{2}", lineCount, Environment.NewLine, ex));
			}

			// clean up cruft
			RepairCourseDatas(listCourseData);

			// SortedSet.Add returns false when the comparer built from Start, End, Name and the
			// workout-interval flag finds an equal entry. That false result drives the duplicate
			// handling below.
			var intervalDatas = new SortedSet<IntervalData>(DelegateComparer<IntervalData>.Create(
				d => d.Start,
				d => d.End,
				d => d.Name,
				d => d.IsWorkoutInterval()
			));

			// The first course interval whose Start/End pair occurs more than once is used to
			// recognise empty placeholder intervals among the duplicates.
			var baseCourseInterval = listCourseIntervalData.GroupBy(x => new { x.Start, x.End }).Where(x => x.Count() > 1)
				.SelectMany(x => x).FirstOrDefault();

			IntervalData workoutInterval = null;
			foreach (var data in listIntervalData)
			{
				// Only the last workout-wide interval is kept. It is held aside and added after
				// the loop, so the overlap removal cannot drop it.
				if (data.IsWorkoutInterval())
				{
					workoutInterval = data;
					continue;
				}

				// On a duplicate, unless it is an all-zero copy of the base course interval, every
				// kept interval that starts at or after the new one and ends at or after its end
				// is removed. The new one is then added. For example, an existing 60–120 is
				// replaced by a later 60–120 or 60–90.
				if (!intervalDatas.Add(data))
				{
					// intervals from AutoPopulateIntervalData are basically empty and only have start/end and name filled in
					if (baseCourseInterval != null
						&& baseCourseInterval.Start == data.Start
						&& baseCourseInterval.End == data.End
						&& baseCourseInterval.Name == data.Name
						&& (int)data.Kilojoules == 0
						&& data.AverageCadence == 0
						&& data.AverageHeartRate == 0
						&& data.AveragePower == 0
						&& data.AverageTargetPower == 0
						&& data.NormalizedPower == 0
						&& (int)data.TrainingStressScore == 0
						&& (int)data.IntensityFactor == 0
						&& (int)data.Distance == 0)
					{
						// Leaves the foreach, so no later entries of listIntervalData are
						// examined.
						break;
					}

					// We need to remove overlapping intervals (this can happen if a seek occurs)
					intervalDatas.RemoveWhere(d =>
						d.Start >= data.Start && !(d.End < data.End)
					);

					intervalDatas.Add(data);
				}
			}

			// This hack ensures that the IntervalReplaceEvent's (or other modifications to the listIntervalData) that
			// occur from single key insertion get converted back into a workout interval, because otherwise, we lose workoutInterval's UUID, which is necessary
			// to snap to duplicate workout intervals when saving the ride file.
			if (workoutInterval != null)
			{
				intervalDatas.Add(workoutInterval);
			}

			var courseDatas = listCourseData.Cast<ICourseData>().ToList();
			var courseIntervalDatas = listCourseIntervalData.Cast<ICourseIntervalData>().ToList();

			// Merge the ExtendIntervals into the datas to create the most complete WorkoutRecordData we can
			foreach (var extendInterval in listExtendIntervalData)
			{
				// Each extend interval rewrites the course and course-interval lists in file
				// order, each building on the previous result, and is then marked as applied.
				courseDatas = extendInterval.GenerateNewCourseData(courseDatas);
				courseIntervalDatas = extendInterval.GenerateNewCourseIntervalData(courseIntervalDatas);
				extendInterval.Applied = true;
			}

			listCourseData = courseDatas.Cast<CourseData>().ToList();
			listCourseIntervalData = courseIntervalDatas.Cast<CourseIntervalData>().ToList();

			// We don't need Undone intervals.
			foreach (var extendInterval in listExtendIntervalData.ToArray())
			{
				if (extendInterval.Undo)
				{
					// An undone extend interval is removed together with the entry just before it
					// in the list. When the undo is first (index 0), only the undo itself is
					// removed.
					var index = listExtendIntervalData.IndexOf(extendInterval);
					if (index >= 1)
						listExtendIntervalData.RemoveAt(index - 1);
					
					listExtendIntervalData.Remove(extendInterval);
				}
			}

			var readResult = new WorkoutRecordFileReadResult();

			// Legacy file format didn't save out the courseIntervalDatas for outside files
			// Here we're going to read up all the workout intervals, see if we have any courseIntervalDatas to match
			// Add the fake data, and then flag to write the updates back out if we had to build fake data
			if (!listCourseIntervalData.Any() && intervalDatas.Any())
			{
				// Only legacy files with recorded intervals but no course intervals get generated
				// ones. The flag makes ReadUnprotected append them to the file.
				listCourseIntervalData.AddRange(_fakeIntervalService.Generate(intervalDatas, listCourseData.ToArray()));
				readResult.ShouldWriteCourseIntervalData = true;
			}

			// Intervals are ordered by Start, then by End descending, so an enclosing interval
			// comes before intervals nested at the same start. For example, 0–600 comes before
			// 0–300.
			readResult.Data = new WorkoutRecordFileData(listWorkoutData.ToArray(), intervalDatas.OrderBy(i => i.Start).ThenByDescending(i => i.End).ToArray(),
				listCourseData.ToArray(), listCourseIntervalData.ToArray(), listExtendIntervalData.ToArray());

			return readResult;
		}

		private WorkoutRecordFile ReadUnprotected(WorkoutRecord workoutRecord)
		{
			var fileId = workoutRecord.GetDataFileId();
			if (!_fileStore.FileExists(fileId))
			{
				_logWriter.WriteLine("Unable to locate file [" + fileId.Id + "]");
				return null;
			}

			// Reading runs through the static reader so the same logic can be used without a file
			// store. Only the generated course intervals are written back, and the file is closed
			// to flush them.
			var readResult = XReadUnprotectedInternal(_persistor.Read(fileId), _fakeIntervalService, (s) => _logWriter.WriteLine(s));

			if (readResult.ShouldWriteCourseIntervalData)
			{
				foreach (var courseIntervalData in readResult.Data.CourseIntervalData)
					_persistor.Write(fileId, courseIntervalData);
				Close(fileId);
			}

			return new WorkoutRecordFile(workoutRecord, readResult.Data);
		}

		/// <summary>
		/// Walks even indexes from 2 and inserts a copy of the previous point whenever two
		/// neighbouring points differ in Seconds. For example, Seconds [0, 60, 120] becomes [0, 60,
		/// 60, 120]: at i = 2, 120 ≠ 60, so {60, FtpPercent of index 1} is inserted. Each inserted
		/// point shifts the rest, and the loop re-reads Count on every pass.
		/// </summary>
		private static void RepairCourseDatas(List<CourseData> _courseDataList)
		{
			// Need at least 2 points
			for (var i = 2; i < _courseDataList.Count; i += 2)
			{
				if (_courseDataList[i].Seconds != _courseDataList[i - 1].Seconds)
				{
					_courseDataList.Insert(i, new CourseData { Seconds = _courseDataList[i - 1].Seconds, FtpPercent = _courseDataList[i - 1].FtpPercent });
				}
			}
		}

		public byte[] ReadImage(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			var fileId = workoutRecord.GetImageFileId();
			// A missing chart image is reported as null, not as an exception.
			if (!_fileStore.FileExists(fileId))
				return null;

			return _fileStore.ReadArray(fileId);
		}

		public void Write(WorkoutRecordFile file)
		{
			if (file == null)
				throw new ArgumentNullException(nameof(file));

			using (Lock(file.WorkoutRecord, callerName: nameof(Write)))
			{
				var destinationFileId = file.Id;
				// Data is written to a ".new" sibling, copied over the destination and then
				// deleted. A failure while writing leaves the destination file untouched. A stale
				// ".new" file from an earlier attempt is deleted first, so appends start from an
				// empty file.
				var tempFileId = new FileId(destinationFileId.Container, destinationFileId.Name + ".new");
				if (_fileStore.FileExists(tempFileId))
					_fileStore.Delete(tempFileId);
				Write(tempFileId, file);
				_fileStore.Copy(tempFileId, destinationFileId, overwrite: true);
				_logWriter.WriteLine("Copied workout record: " + destinationFileId.Id);
				_fileStore.Delete(tempFileId);
			}
		}

		private void Write(IFileId fileId, IWorkoutRecordData data)
		{
			// All five writers append to the same file, in XWrite's order, and the file is closed
			// once at the end.
			XWrite(
				data,
				o => Append(fileId, o),
				o => Append(fileId, o),
				o => Append(fileId, o),
				o => Append(fileId, o),
				o => Append(fileId, o)
			);

			Close(fileId);
		}

		/// <summary>
		/// Writes in a fixed order: course data, course intervals, extend intervals, workout
		/// samples, then intervals without fakes. The reader groups entries by type, so this order
		/// keeps each group's internal order.
		/// </summary>
		public static void XWrite(IWorkoutRecordData data, Action<ICourseData[]> writeCourseData, Action<ICourseIntervalData[]> writeCourseIntervalData,
			Action<IExtendInterval[]> writeExtendIntervalData, Action<IWorkoutData[]> writeWorkoutData, Action<IIntervalData[]> writeIntervalData)
		{
			writeCourseData(data.CourseData);
			writeCourseIntervalData(data.CourseIntervalData);
			writeExtendIntervalData(data.ExtendIntervalData);
			writeWorkoutData(data.WorkoutData);
			writeIntervalData(ExcludeFakeIntervals(data.IntervalData));
		}

		public async Task WriteAsync(WorkoutRecordFile file)
		{
			if (file == null)
				throw new ArgumentNullException(nameof(file));

			using (Lock(file.WorkoutRecord, callerName: nameof(WriteAsync)))
			{
				var destinationFileId = file.Id;
				var tempFileId = new FileId(destinationFileId.Container, destinationFileId.Name + ".new");
				if (_fileStore.FileExists(tempFileId))
					_fileStore.Delete(tempFileId);
				await WriteAsync(tempFileId, file);
				_fileStore.Copy(tempFileId, destinationFileId, overwrite: true);
				_logWriter.WriteLine("Copied workout record: " + destinationFileId.Id);
				_fileStore.Delete(tempFileId);
			}
		}

		private async Task WriteAsync(IFileId fileId, IWorkoutRecordData data)
		{
			// Same order as XWrite. Fake intervals are filtered here because AppendAsync, unlike
			// Append, does not filter them.
			await AppendAsync(fileId, data.CourseData);
			await AppendAsync(fileId, data.CourseIntervalData);
			await AppendAsync(fileId, data.ExtendIntervalData);
			await AppendAsync(fileId, data.WorkoutData);
			await AppendAsync(fileId, ExcludeFakeIntervals(data.IntervalData));
			Close(fileId);
		}

		public IFileId WriteImage(WorkoutRecord workoutRecord, byte[] image)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));
			if (image == null)
				throw new ArgumentNullException(nameof(image));

			var fileId = workoutRecord.GetImageFileId();
			_fileStore.Write(fileId, image);
			// The event is published after the image is stored. Observables from
			// GetImageForRideAsync re-emit their current value when they receive it.
			_bus.Publish(new ImageChangedEvent<WorkoutRecord>(workoutRecord));

			return fileId;
		}

		public async Task<IFileId> WriteImageAsync(WorkoutRecord workoutRecord, byte[] image)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));
			if (image == null)
				throw new ArgumentNullException(nameof(image));

			var fileId = workoutRecord.GetImageFileId();
			await _fileStore.WriteAsync(fileId, image);
			_bus.Publish(new ImageChangedEvent<WorkoutRecord>(workoutRecord));			
			return fileId;
		}

		public async Task<bool> DownloadOutsideRideImageAsync(WorkoutRecord workoutRecord, ImageSize size)
		{
			// Null records and records that are not outside rides return false without any HTTP
			// call.
			if (workoutRecord == null || !workoutRecord.IsOutside)
				return false;

			var uri = $"v1/OutsideRideImages/{workoutRecord.Id}?size={size.Width}x{size.Height}";

			var fileId = workoutRecord.GetOutsideImageFileId(size);
			try
			{
				// A failed download is logged and reported as false, whether it is an
				// HttpException or any other exception. The caller then falls back to the chart
				// image.
				await Download(uri, fileId, workoutRecord.Updated);
				return true;
			}
			catch (HttpException ex)
			{
				_logWriter.WriteLine($"Failed downloading outside ride image: {ex} - {uri}");
			}
			catch (Exception ex)
			{
				_logWriter.WriteLine($"Failed retrieving outside ride image: {ex} - {uri}");
			}

			return false;
		}

		public IObservable<ImagePath> GetImageForRideAsync(WorkoutRecord workoutRecord, ImageSize size)
		{
			if (workoutRecord == null)
			{
				return Observable.Return(ImagePath.Fail(null));
			}

			// The subject starts with a placeholder with no path and always holds the latest state
			// for late subscribers.
			var displayImageSubject = new BehaviorSubject<ImagePath>(ImagePath.Placeholder(null));

			var chartImagePath = _filePathProvider.GetPath(workoutRecord.GetImageFileId());

			// If this is an outside ride, try to get a map image
			if (workoutRecord.HasPathCoordinates)
			{
				// When the local map file is already current, Download returns without awaiting,
				// so the task may already be complete here. In that case the final state is
				// emitted at once, with no placeholder step.
				var downloadTask = DownloadOutsideRideImageAsync(workoutRecord, size);
				var mapImagePath = _filePathProvider.GetPath(workoutRecord.GetOutsideImageFileId(size));

				if (downloadTask.Status == TaskStatus.RanToCompletion)
				{
					if (downloadTask.Result)
						displayImageSubject.OnNext(ImagePath.Success(mapImagePath));
					else
						displayImageSubject.OnNext(ImagePath.Fail(chartImagePath));
				}
				else
				{
					// While the download runs, the chart path is shown as a placeholder. When it
					// finishes, the result switches to the map (success) or the chart (fail).
					displayImageSubject.OnNext(ImagePath.Placeholder(chartImagePath));

					downloadTask.ToObservable()
						.Subscribe(downloaded =>
						{
							if (downloaded)
								displayImageSubject.OnNext(ImagePath.Success(mapImagePath));
							else
								displayImageSubject.OnNext(ImagePath.Fail(chartImagePath));
						});
				}
			}
			else
			{
				// Rides without path coordinates use the chart image directly. The returned stream
				// re-emits the subject's current value on every ImageChangedEvent<WorkoutRecord>,
				// for any record, so consumers can reload a rewritten file.
				displayImageSubject.OnNext(ImagePath.Success(chartImagePath));
			}

			// Broadcast new ride event 
			return displayImageSubject.Merge(_bus
				.OfType<ImageChangedEvent<WorkoutRecord>>()
				.Select(x => displayImageSubject.Value));
		}

		private async Task Download(string uri, IFileId fileId, DateTime updatedDate)
		{
			Task downloadTask;

			lock (_outsideRideImageDownloads)
			{
				// The freshness check and the lookup share the same lock. A file written at or
				// after the record's Updated time is treated as current, and no download starts.
				if (_fileStore.FileExists(fileId) && _fileStore.GetLastUpdated(fileId) >= updatedDate)
				{
					return;
				}

				if (!_outsideRideImageDownloads.TryGetValue(uri, out downloadTask))
				{
					// A new download starts only if none is in flight for this URI. Concurrent
					// callers await the same task and see the same exception.
					_outsideRideImageDownloads[uri] = downloadTask = DownloadAndSave(uri, fileId);
				}
			}
			try
			{
				await downloadTask;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// The entry is removed whether the download succeeds or fails, so a later call
				// rechecks the file and can retry.
				lock (_outsideRideImageDownloads)
				{
					_outsideRideImageDownloads.Remove(uri);
				}
			}
		}

		private async Task DownloadAndSave(string uri, IFileId fileId)
		{
			// The response is disposed after the store has written it to the image file.
			using (var response = await _httpClient.GetAsync(uri, default(CancellationToken)))
			{
				await _fileStore.WriteAsync(fileId, response);
			}
		}

		#region Persistence Interface

		/// <summary>
		/// Removes any item that is an IIntervalData flagged as fake before writing. Other item
		/// types pass through unchanged. Except also removes duplicate items.
		/// </summary>
		private void Append<T>(IFileId fileId, params T[] items)
		{
			// Exclude fake intervals 
			_persistor.Write(
				fileId,
				items
					.Except(items.OfType<IIntervalData>().Where(x => x.IsFake).Cast<T>())
					.ToArray()
			);
		}

		/// <summary>
		/// Unlike Append, this writes items as given, without filtering fakes.
		/// </summary>
		private Task AppendAsync<T>(IFileId fileId, params T[] items)
		{
			return _persistor.WriteAsync(fileId, items);
		}

		/// <summary>
		/// Closing flushes the pending appends. Every write path in this class calls it after
		/// writing.
		/// </summary>
		private void Close(IFileId fileId)
		{
			_fileStore.Close(fileId);
		}

		#endregion

		private static IIntervalData[] ExcludeFakeIntervals(IIntervalData[] items)
		{
			return items.Where(item => !item.IsFake).ToArray();
		}

		#endregion

		/// <summary>
		/// Holds the record's lock from construction until Dispose, and appends items straight to
		/// the data file as they are recorded.
		/// </summary>
		class Recorder : IWorkoutRecorder
		{
			#region Fields

			private readonly WorkoutRecordFileService _fileService;
			private readonly IFileId _fileId;
			private readonly IDisposable _lock;

			/// <summary>
			/// Set under _syncRoot. After it is set, Record calls are logged and ignored.
			/// </summary>
			private bool _isDisposed;
			private readonly object _syncRoot = new object();

			#endregion

			#region Constructors

			public Recorder(WorkoutRecordFileService fileService, WorkoutRecord workoutRecord)
			{
				if (workoutRecord == null)
					throw new ArgumentNullException(nameof(workoutRecord));

				_fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
				_fileId = workoutRecord.GetDataFileId();

				// Takes the lock with throwUntilReleased, and the lock stays held after the
				// constructor returns, which keeps other file operations on the same record away
				// until Dispose.
				_lock = _fileService.Lock(workoutRecord, throwUntilReleased: true);
			}

			#endregion

			protected void Dispose(bool disposing)
			{
				if (disposing)
				{
					try
					{
						_fileService.Close(_fileId);
					}
					finally
					{
						// The lock is released in finally, so the record is unlocked even if
						// closing the file throws.
						_lock.Dispose();
						_isDisposed = true;
					}
				}
			}

			#region IDisposable

			public void Dispose()
			{
				lock (_syncRoot)
				{
					// Checking the flag under _syncRoot makes a repeated Dispose call a no-op and
					// keeps it from racing with Record.
					if (_isDisposed) return;

					Dispose(true);

					_isDisposed = true;
					GC.SuppressFinalize(this);
				}
			}

			#endregion

			#region IWorkoutRecorder interface

			public void Record(ICourseData[] items)
			{
				RecordInternal(items);
			}

			public void Record(ICourseIntervalData[] items)
			{
				RecordInternal(items);
			}

			public void Record(IWorkoutData[] items)
			{
				RecordInternal(items);
			}

			public void Record(IExtendInterval[] items)
			{
				RecordInternal(items);
			}

			public void Record(IIntervalData[] items)
			{
				// Fake intervals are dropped before recording, so they never reach the file.
				RecordInternal(ExcludeFakeIntervals(items));
			}

			private void RecordInternal<T>(params T[] items)
			{
				if (items == null)
					throw new ArgumentNullException(nameof(items));

				lock (_syncRoot)
				{
					// Recording after dispose is logged and skipped, because the lock that made
					// appends exclusive has been released.
					if (_isDisposed)
					{
						TrackingLastFileLogger.Log($"Ignoring Record call because this recorder has already been disposed, which means this recorder does not have a lock on the file. Do not call Record on a disposed instance.", GetType().Name, true);
						return;
					}
					_fileService.Append(_fileId, items);
				}
			}


			public void Record(ICourseData[] courseDatas, ICourseIntervalData[] courseIntervalDatas, IExtendInterval[] extendIntervals, IWorkoutData[] workoutData)
			{
				if (courseDatas == null)
					throw new ArgumentNullException(nameof(courseDatas));
				if (courseIntervalDatas == null)
					throw new ArgumentNullException(nameof(courseIntervalDatas));
				if (extendIntervals == null)
					throw new ArgumentNullException(nameof(extendIntervals));
				if (workoutData == null)
					throw new ArgumentNullException(nameof(workoutData));

				// Holding _syncRoot across all four appends keeps a concurrent Dispose from
				// landing between them. RecordInternal takes the same monitor again, which is
				// allowed because C# locks are re-entrant.
				lock (_syncRoot)
				{
					if (_isDisposed)
					{
						TrackingLastFileLogger.Log($"Ignoring Record call because this recorder has already been disposed, which means this recorder does not have a lock on the file. Do not call Record on a disposed instance.", GetType().Name, true);
						return;
					}

					RecordInternal(courseDatas);
					RecordInternal(courseIntervalDatas);
					RecordInternal(extendIntervals);
					RecordInternal(workoutData);
				}
			}

			#endregion
		}

		/// <summary>
		/// The image state sent by GetImageForRideAsync: a placeholder while waiting, success with
		/// the image path, or an error that carries a fallback path.
		/// </summary>
		public class ImagePath
		{
			public string Path { get; private set; }
			public bool IsError { get; private set; }
			public bool IsPlaceholder { get; private set; }

			public static ImagePath Success(string path)
			{
				return new ImagePath
				{
					Path = path,
					IsError = false,
					IsPlaceholder = false
				};
			}

			public static ImagePath Placeholder(string path)
			{
				return new ImagePath
				{
					Path = path,
					IsError = false,
					IsPlaceholder = true
				};
			}

			public static ImagePath Fail(string fallbackPath)
			{
				return new ImagePath
				{
					Path = fallbackPath,
					IsError = true,
					IsPlaceholder = false
				};
			}
		}
	}
}
