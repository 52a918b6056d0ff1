using System;
using ElneTia.Client.Commands;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Downloads a ride by pulling the server's copy of its record with the ride data, which the
    /// record's adapter writes to the ride's data file.
    /// </summary>
    public class RideDownloadService : IRideDownloadService
    {
        private readonly IAccessor _accessor;
        private readonly Func<WorkoutRecordGetLatestCommand> _createCommand;

        public RideDownloadService(IAccessor accessor, Func<WorkoutRecordGetLatestCommand> createCommand)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            _createCommand = createCommand ?? throw new ArgumentNullException(nameof(createCommand));
        }

        /// <summary>
        /// Starts at once; a failed download is tried again up to retries times, and the job then
        /// ends false. Canceling the job cancels the download under way.
        /// </summary>
        public IJob<WorkoutRecord> Download(WorkoutRecord workoutRecord, int retries = 0)
        {
            var job = new Job<WorkoutRecord>(workoutRecord, async (record, token) =>
            {
                var command = _createCommand();
                command.Accessor = _accessor;
                command.Entity = record;
                using (token.Register(command.Cancel))
                {
                    await command.ExecuteAsync();
                }
            }, retries);
            job.Start().DoNotAwait();
            return job;
        }
    }
}
