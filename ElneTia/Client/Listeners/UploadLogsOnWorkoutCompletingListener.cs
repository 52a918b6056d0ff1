namespace ElneTia.Client.Listeners
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using Devices.Studio;
    using Domain;
    using Interfaces;
    using Services;
    using ElneTia.Extensions;
    using ElneTia.Interfaces;
    using Utilities;

    public class UploadLogsOnWorkoutCompletingListener : IWorkoutCompletingListener
    {
        private readonly IAccessor _accessor;
        private readonly IFileLogger _fileLogger;
        private readonly IMemberService _memberService;
        private readonly ISynchronizationService _synchronizationService;

        /// <summary>
        /// Priority 999 puts this listener at the far end of the order from the others.
        /// </summary>
        public int Priority => 999;

        public UploadLogsOnWorkoutCompletingListener(
            IAccessor accessor,
            IFileLogger fileLogger,
            IMemberService memberService,
            ISynchronizationService synchronizationService)
        {
            _accessor = accessor;
            _fileLogger = fileLogger;
            _memberService = memberService;
            _synchronizationService = synchronizationService;
        }

        /// <summary>
        /// Triggered when a workout completes.
        /// </summary>
        /// <param name="workoutRecord">The result of the workout.</param>
        /// <param name="intervals">Workout intervals in ride data.</param>
        /// <returns>await</returns>
        public Task OnWorkoutCompleting(WorkoutRecord workoutRecord, IIntervalData[] intervals)
        {
            if (workoutRecord == null)
            {
                return Task.FromResult(true);
            }

            // Member is used without a null check, so a current member is required here.
            Member member = _memberService.CurrentMember;

            _fileLogger.WriteLine("Uploading log because WorkoutRecord " + workoutRecord.Id + " was completed.", nameof(UploadLogsOnWorkoutCompletingListener));

            // start a new log
            // LogBeginning doesn't upload immediately, so that sync service will be able to upload it with it's own session state
            StartNewLogs(member.Id.ToString(CultureInfo.InvariantCulture));
            _fileLogger.WriteLine("Started new log because WorkoutRecord " + workoutRecord.Id + " was completed.", nameof(UploadLogsOnWorkoutCompletingListener));
            _fileLogger.WriteLine("Member is \"" + member.Username + "\".", nameof(UploadLogsOnWorkoutCompletingListener));

            // This will force the member to sync if they updated any settings in the member menu while signed in as
            // this user. Without this, the server will not have the latest version of the member until the next
            // Article/WorkoutPlan is downloaded
            if (MemberNeedsPushingFlag.Value)
            {
                _synchronizationService.PushMember(member);

                MemberNeedsPushingFlag.Value = false;
            }

            // Both uploads run fire-and-forget, so slow uploads don't hold up completion.
            _synchronizationService.UploadLogs().DoNotAwait();
            _synchronizationService.UploadDeviceData().DoNotAwait();

            return Task.FromResult(true);
        }

        private void StartNewLogs(string partition)
        {
            _fileLogger.StartNew(partition);

            try
            {
                // Try to sync supplemental logs as well
                _accessor?
                    .GetAll<IDeviceFileRecorder>()?
                    .ForEach(d =>
                    {
                        // A failure in one recorder is logged and does not stop the rest from
                        // starting new logs.
                        try
                        {
                            d.StartNew(partition);
                        }
                        catch
                        {
                            _fileLogger.WriteLine($"Error starting new supplemental log for {d?.GetType()}", nameof(UploadLogsOnWorkoutCompletingListener));
                        }
                    });
            }
            catch
            {
                _fileLogger.WriteLine($"Error starting new supplemental log while getting IDeviceFileRecorder's.", nameof(UploadLogsOnWorkoutCompletingListener));
            }
        }
    }
}
