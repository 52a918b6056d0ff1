using System;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Recomputes a recorded ride's intervals from its data file and copies the whole-workout
    /// summary back onto the record.
    /// </summary>
    public class RideProcessor
    {
        private readonly WorkoutRecordFileService _fileService;
        private readonly IUnitOfWork _unitOfWork;

        public RideProcessor(WorkoutRecordFileService fileService, IUnitOfWork unitOfWork)
        {
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        /// <summary>
        /// A ride whose file cannot be read or has no workout interval is left as it is.
        /// </summary>
        public void Process(WorkoutRecord record, bool isRideComplete)
        {
            var data = _fileService.ProcessIntervals(record);
            if (data?.WorkoutInterval == null)
                return;

            var workout = _unitOfWork.Query<Workout>().FirstOrDefault(x => x.Id == record.WorkoutId);
            record.UpdateFrom(data.WorkoutData, data.WorkoutInterval, data.ExtendIntervalData, isRideComplete, workout?.ClientSupportLevel ?? record.ClientSupportLevel);
            _unitOfWork.Save<WorkoutRecord, string>(record);
            _unitOfWork.Commit();
        }

        /// <summary>
        /// Restores recorded intervals missing from the file, then processes the ride as complete.
        /// </summary>
        public void FixUp(WorkoutRecord record)
        {
            _fileService.AddMissingIntervals(record);
            Process(record, true);
        }
    }
}
