/*
 * Builds workout file readers from a workout's stored lines, and reports whether a workout's file
 * parses into a usable reader. Services are taken from the accessor on first use and cached in
 * fields. Read and IsWorkoutFileValid both construct a ClientWorkoutFileReader, which parses in
 * its constructor. Both catch any failure, log it, and return an invalid result instead of
 * throwing. WorkoutRecordFileData holds the record arrays and exposes them through its interfaces.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Interfaces;
using Workout = ElneTia.Client.Domain.Workout;
using WorkoutRecord = ElneTia.Client.Domain.WorkoutRecord;

namespace ElneTia.Client.Services
{
    public class WorkoutFileReaderFactory : IWorkoutFileReaderFactory
    {
        private readonly IAccessor _accessor;
        private IFakeIntervalService _fakeIntervalService;
        private FileLogWriter _logger;
        private IWorkoutFileService _fileService;
        private IUnitOfWork _unitOfWork;

        public WorkoutFileReaderFactory(IAccessor accessor)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            _accessor = accessor;
        }

        /// <summary>
        /// Resolved from the accessor on first access and kept. If the accessor returns null, it is
        /// asked again on the next access.
        /// </summary>
        public IFakeIntervalService FakeIntervalService => _fakeIntervalService ?? (_fakeIntervalService = _accessor.Get<IFakeIntervalService>());

        private FileLogWriter Logger => _logger ?? (_logger = new FileLogWriter(_accessor.Get<IFileLogger>(), "WorkoutFileReaderFactory"));

        public IWorkoutFileService FileService => _fileService ?? (_fileService = _accessor.Get<IWorkoutFileService>());

        private IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = _accessor.Get<IUnitOfWork>());

        /// <summary>
        /// Logs and returns false when no workout has this id, when the file yields no positive
        /// length, or when lookup, reading or parsing throws.
        /// </summary>
        public bool IsWorkoutFileValid(int workoutId)
        {
            try
            {
                var workout = UnitOfWork.GetById<Workout, int>(workoutId);
                if (workout == null)
                {
                    Logger.WriteLine($"IsWorkoutFileValid - Workout does not exist in database. Id:{workoutId}");
                    return false;
                }

                var workoutFileReader = new ClientWorkoutFileReader(workout, FakeIntervalService, FileService.ReadLines(workout));
                if (!workoutFileReader.IsValid)
                {
                    Logger.WriteLine($"IsWorkoutFileValid - Workout is not valid. Id:{workoutId}");
                }

                return workoutFileReader.IsValid;
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"IsWorkoutFileValid - Failed to read workout. Id:{workoutId}{Environment.NewLine}{ex}");
                return false;
            }
        }

        /// <summary>
        /// A null workout throws before the try. Any later failure is logged with id and name and
        /// returns an empty reader whose IsValid is false, so callers must check IsValid.
        /// </summary>
        public IWorkoutFileReader Read(Workout workout)
        {
            if (workout == null)
            {
                throw new ArgumentNullException(nameof(workout));
            }

            try
            {
                return new ClientWorkoutFileReader(workout, FakeIntervalService, FileService.ReadLines(workout));
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"Read - Failed to read workout. Id:{workout.Id}, Name:{workout.Name}{Environment.NewLine}{ex}");
                return new ClientWorkoutFileReader();
            }
        }

        public class ClientWorkoutFileReader : WorkoutFileReader, IWorkoutFileReader
        {
            internal ClientWorkoutFileReader()
            {
            }

            /// <summary>
            /// The base constructor parses the lines before this body runs, so a null workout is
            /// rejected only after parsing.
            /// </summary>
            public ClientWorkoutFileReader(Workout workout, IFakeIntervalService fakeIntervalService, string[] lines) : base(fakeIntervalService, lines)
            {
                if (workout == null)
                {
                    throw new ArgumentNullException(nameof(workout));
                }
                Workout = workout;
            }

            public Workout Workout { get; }
        }
    }

    public class WorkoutRecordFileData : IConcreteWorkoutRecordData, IWorkoutRecordData
    {
        /// <summary>
        /// Stores the passed arrays themselves; later changes to their elements are visible through
        /// this object.
        /// </summary>
        public WorkoutRecordFileData(WorkoutData[] workoutData, IntervalData[] intervalData, CourseData[] courseData, CourseIntervalData[] courseIntervalData, ExtendInterval[] extendIntervals)
        {
            WorkoutData = workoutData;
            IntervalData = intervalData;
            CourseData = courseData;
            CourseIntervalData = courseIntervalData;
            ExtendIntervalData = extendIntervals;
        }

        public CourseData[] CourseData { get; }

        public CourseIntervalData[] CourseIntervalData { get; }

        public ExtendInterval[] ExtendIntervalData { get; }

        public IntervalData[] IntervalData { get; }

        public WorkoutData[] WorkoutData { get; }

        public IntervalData WorkoutInterval { get;  }

        public WorkoutRecord WorkoutRecord { get;  }

        /// <summary>
        /// Each typed array is returned as its interface array through array covariance. Storing an
        /// element of another type through the interface array throws ArrayTypeMismatchException.
        /// </summary>
        ICourseData[] IWorkoutRecordData.CourseData => CourseData;

        ICourseIntervalData[] IWorkoutRecordData.CourseIntervalData => CourseIntervalData;

        IExtendInterval[] IWorkoutRecordData.ExtendIntervalData => ExtendIntervalData;

        IIntervalData[] IWorkoutRecordData.IntervalData => IntervalData;

        IWorkoutData[] IWorkoutRecordData.WorkoutData => WorkoutData;

        IIntervalData IWorkoutRecordData.WorkoutInterval => WorkoutInterval;
    }
}
