/*
 * Reacts to a finishing workout by deciding whether the rider's FTP should change.
 * OnWorkoutCompleting first screens the record and loads its workout through the unit of work. It
 * then restores test-interval flags from the workout file, asks the calculator for an FTP from the
 * test intervals, and has the recommendation service propose it. Only an accepted proposal saves
 * the FTP on the member; if the value also passes Calculations.IsFtpValid, it is stamped on the
 * workout record, which is marked NeedsPushing and saved. Each early exit writes one reason to the
 * file log.
 */
namespace ElneTia.Client.Listeners
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Interfaces;
    using ElneTia.Interfaces.Enum;
    using ElneTia.Interfaces;
    using ElneTia.Utilities;
    using Utilities;

    /// <seealso cref="ElneTia.Client.Interfaces.IWorkoutCompletingListener" />
    public class MemberRecommendationsWorkoutCompletingListener : IWorkoutCompletingListener
    {
        /// <summary>
        /// Log writer tied to this class's type, built in the constructor from the injected file
        /// logger.
        /// </summary>
        private readonly FileLogWriter _logger;
        private readonly IWorkoutFileReaderFactory _workoutFileReaderFactory;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IFtpRecommendationService _ftpRecommendationService;
        private readonly IFtpTestResultCalculator _ftpTestResultCalculator;
        private readonly IMemberService _memberService;

        public int Priority => 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberRecommendationsWorkoutCompletingListener"/> class.
        /// </summary>
        /// <param name="workoutFileReaderFactory">The workout file reader factory.</param>
        /// <param name="unitOfWork">The unit of work.</param>
        /// <param name="fileLogger">The file logger.</param>
        /// <param name="ftpRecommendationService">The FTP recommendation service.</param>
        /// <param name="ftpTestResultCalculator">The FTP test result calculator.</param>
        /// <param name="memberService">The member service.</param>
        public MemberRecommendationsWorkoutCompletingListener(
            IWorkoutFileReaderFactory workoutFileReaderFactory,
            IUnitOfWork unitOfWork,
            IFileLogger fileLogger,
            IFtpRecommendationService ftpRecommendationService,
            IFtpTestResultCalculator ftpTestResultCalculator,
            IMemberService memberService)
        {
            // Only these three dependencies are null-checked; the reader factory, calculator and
            // member service are stored as given.
            if (unitOfWork == null) throw new ArgumentNullException(nameof(unitOfWork));
            if (fileLogger == null) throw new ArgumentNullException(nameof(fileLogger));
            if (ftpRecommendationService == null) throw new ArgumentNullException(nameof(ftpRecommendationService));

            _logger = new FileLogWriter(fileLogger, GetType());
            _workoutFileReaderFactory = workoutFileReaderFactory;
            _unitOfWork = unitOfWork;
            _ftpRecommendationService = ftpRecommendationService;
            _ftpTestResultCalculator = ftpTestResultCalculator;
            _memberService = memberService;
        }

        /// <summary>
        /// Called when a workout is completing.
        /// </summary>
        /// <param name="workoutRecord">The workout record.</param>
        /// <param name="intervals">The intervals.</param>
        public async Task OnWorkoutCompleting(Domain.WorkoutRecord workoutRecord, IIntervalData[] intervals)
        {
            // Each guard below ends the method with nothing saved and writes one log line, so the
            // log shows which check stopped a recommendation.
            if (workoutRecord == null)
            {
                _logger.WriteLine("No FTP change made because the WorkoutRecord is null.");
                return;
            }

            if (!workoutRecord.WorkoutId.HasValue)
            {
                _logger.WriteLine("No FTP change made because the WorkoutRecord is did not have a WorkoutId.");
                return;
            }

            if (workoutRecord.IsDeleted)
            {
                _logger.WriteLine("No FTP change made because WorkoutRecord.IsDeleted=true.");
                return;
            }

            // The record holds only the workout id; the loaded workout supplies FtpMultiplier,
            // IsRampTest and the file used to restore test flags.
            var workout = _unitOfWork.GetById<Domain.Workout, int>(workoutRecord.WorkoutId.Value);

            if (workout == null)
            {
                _logger.WriteLine("No FTP change made because workout was not found.");
                return;
            }

            // since intervals can be deserialized from WorkoutRecord.Intervals, which doesn't contain WheelTestIntervals info
            // we need to use the workout file to restore which ones are test intervals.
            intervals = UseWorkoutFileToRestoreWhichIntervalsAreTestIntervals(intervals, workout);

            // Intervals with none flagged as a test, even after restoration, produce no
            // recommendation.
            var testIntervals = intervals.Where(x => x.TestInterval).ToArray();

            if (!testIntervals.Any())
            {
                _logger.WriteLine("No FTP change made because no test intervals were found.");
                return;
            }

            // A null result means no recommendation; ftp is nullable, so the .Value uses below are
            // reached only after this check.
            var ftp = _ftpTestResultCalculator.GetFtpRecommendationFor(workout?.FtpMultiplier, testIntervals);

            if (ftp == null)
            {
                _logger.WriteLine("No FTP change made because GetFtpRecommendationFor returned null.");
                return;
            }

            var currentMember = _memberService.CurrentMember;

            _logger.WriteLine($"Prompting FTP recommendation {currentMember.Ftp} to {ftp}.");

            // The result is a pair: Item1 is the decision, and Item2 is an optional value that
            // replaces the recommended FTP when present.
            var promptFtpChangeResult = await _ftpRecommendationService.ProposeFtpChangeAsync(currentMember.Ftp, ftp.Value, workout.IsRampTest);

            // Any decision other than AcceptFtp counts as declining, and nothing is saved.
            if (promptFtpChangeResult.Item1 != ProposeFtpChangeResult.AcceptFtp)
            {
                _logger.WriteLine("No FTP change made because the user ignored the FTP recommendation.");
                return;
            }

            // Example: a recommendation of 250 with Item2 of 240 saves 240; with Item2 null, 250
            // is saved.
            ftp = promptFtpChangeResult.Item2 ?? ftp;

            // Captured before SaveFtp so the log line can report the old and new values.
            var oldFtp = currentMember.Ftp;

            _logger.WriteLine($"Changing ftp from {oldFtp} to {ftp}.");
            await _ftpRecommendationService.SaveFtp(currentMember, ftp.Value);

            // The member's FTP has already been saved at this point; only a value passing
            // IsFtpValid is also copied onto the workout record and queued for pushing.
            if (Calculations.IsFtpValid(ftp.Value))
            {
                workoutRecord.SynchronizationState = SynchronizationState.NeedsPushing;
                workoutRecord.Ftp = ftp.Value;
                _unitOfWork.Save<Domain.WorkoutRecord, string>(workoutRecord);
            }
        }

        /// <summary>
        /// Works on IntervalData.Clone results rather than the incoming elements, and returns the
        /// original array unchanged when no workout file can be read. An interval is matched to a
        /// file interval by equal Name, Start and End.
        /// </summary>
        private IIntervalData[] UseWorkoutFileToRestoreWhichIntervalsAreTestIntervals(IIntervalData[] intervals, Domain.Workout workout)
        {
            // ReSharper disable once SuspiciousTypeConversion.Global
            var workoutFile = _workoutFileReaderFactory.Read(workout);

            if (workoutFile != null)
            {
                var modifiableIntervals = intervals.Select(i => Shared.Services.Domain.IntervalData.Clone(i)).ToArray();

                foreach (var modifiableInterval in modifiableIntervals)
                {
                    ICourseIntervalData matching = workoutFile.IntervalData().FirstOrDefault(i => i.Name == modifiableInterval.Name && i.Start == modifiableInterval.Start && i.End == modifiableInterval.End);
                    // Flags are only added here, never cleared. Example: an interval named "Test"
                    // spanning 600–1800 and not flagged becomes a test interval if the file has a
                    // flagged interval with that name, start and end; an unmatched interval keeps
                    // its own flag.
                    modifiableInterval.TestInterval = modifiableInterval.TestInterval || (matching?.TestInterval ?? false);
                }

                return modifiableIntervals;
            }

            return intervals;
        }
    }
}
