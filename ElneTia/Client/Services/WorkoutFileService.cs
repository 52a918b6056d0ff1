using System;
using System.Text;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Handles file operations related to a <see cref="Workout"/>.
    /// </summary>
    public class WorkoutFileService : IWorkoutFileService
    {
        private readonly IAccessor _accessor;
        private readonly IMessageBus _bus;
        private readonly IFileStore _fileStore;

        private IWorkoutEncryptionService _encryptionService;

        /// <summary>
        /// Instantiates a new instance of the <see cref="WorkoutFileService"/> class.
        /// </summary>
        /// <param name="accessor">An <see cref="IAccessor"/> to use when resolving dependencies.</param>
        /// <param name="bus">The <see cref="IMessageBus"/> instance to publish events to.</param>
        /// <param name="fileStore">The <see cref="IFileStore"/> to use to provide access to workout files.</param>
        public WorkoutFileService(IAccessor accessor, IMessageBus bus, IFileStore fileStore)
        {
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));
            if (bus == null)
                throw new ArgumentNullException(nameof(bus));
            if (fileStore == null)
                throw new ArgumentNullException(nameof(fileStore));

            _accessor = accessor;
            _bus = bus;
            _fileStore = fileStore;
        }

        /// <summary>
        /// The encryption service is resolved on first use and cached; the null check and
        /// assignment are not synchronized, so concurrent first calls may each resolve it.
        /// </summary>
        public IWorkoutEncryptionService EncryptionService => _encryptionService ?? (_encryptionService = _accessor.Get<IWorkoutEncryptionService>());

        public string[] ReadLines(Workout workout)
        {
            if (workout == null)
                throw new ArgumentNullException(nameof(workout));

            return _fileStore.Invoke(workout.GetDataFileId(),
                context =>
                {
                    // The decrypt label is "#<Id> \"<Name>\""; the repair log at 68 formats the
                    // workout object itself instead of its Id, so the two texts can differ.
                    var lines = WorkoutFileReader.ToLines(Encoding.UTF8.GetString(EncryptionService.Decrypt(context, $"#{workout.Id} \"{workout.Name}\"")));
                    // Repair runs inside the same file context as the read, so a damaged file is
                    // rewritten before the lines are returned and the caller receives the repaired
                    // lines.
                    HandleLegacyCorruptedWorkoutFile(workout, context, ref lines);
                    return lines;
                }
            );
        }

        private void HandleLegacyCorruptedWorkoutFile(Workout workout, IFileContext context, ref string[] lines)
        {
            // Only a repaired (corrupted) result triggers a write; a file that validates unchanged is never
            // rewritten, so a normal read stays read-only.
            if (WorkoutFileReader.ValidateOrRepairLines(ref lines) == WorkoutFileReader.ValidationResult.SuccessfulButInputIsCorrupted)
            {
                var workoutComment = $"#{workout} \"{workout.Name}\"";
                // The log entries come before and after the write; if the write throws, only the
                // first entry is recorded.
                TrackingLastFileLogger.Log($"Workout file {workoutComment} is corrupted. Repairing workout file.", GetType().Name);
                // The repaired lines go back through WriteToContext, so the fixed file is
                // encrypted the same way as a normal save.
                WriteToContext(context, WorkoutFileReader.ToFileContents(lines));
                TrackingLastFileLogger.Log($"Repaired corrupted workout file {workoutComment}.", GetType().Name);
            }
        }

        /// <summary>
        /// Saves the workout file, overwriting any existing file.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <param name="content">The file content to write.</param>
        /// <returns>The <see cref="IFileId"/> of the file that was written to.</returns>
        public IFileId Write(Workout workout, string content)
        {
            if (workout == null)
                throw new ArgumentNullException(nameof(workout));

            return _fileStore.Invoke(workout.GetDataFileId(),
                context =>
                {
                    WriteToContext(context, content);
                    return context.FileId;
                });
        }

        private void WriteToContext(IFileContext context, string content)
        {
            // Content is encoded as UTF-8 here and decoded as UTF-8 in ReadLines; both sides must
            // change together.
            EncryptionService.Encrypt(context, Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// Asynchronously saves the workout file, overwriting any existing file.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <param name="content">The file content to write.</param>
        /// <returns>A <see cref="Task"/> that returns the <see cref="IFileId"/> of the file that was written to.</returns>
        public async Task<IFileId> WriteAsync(Workout workout, string content)
        {
            if (workout == null)
                throw new ArgumentNullException(nameof(workout));

            var fileId = workout.GetDataFileId();
            // Unlike Write, this passes the file id straight to the encryption service instead of
            // going through the file store's context.
            await EncryptionService.EncryptAsync(fileId, Encoding.UTF8.GetBytes(content));
            return fileId;
        }

        /// <summary>
        /// Saves the image file, overwriting any existing image.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <param name="content">The image binary content.</param>
        /// <returns>The <see cref="IFileId"/> of the file that was written to.</returns>
        public IFileId WriteImage(Workout workout, byte[] content)
        {
            if (workout == null)
                throw new ArgumentNullException(nameof(workout));

            var fileId = workout.GetImageFileId();
            // The true argument goes with the summary's overwrite of an existing image.
            _fileStore.Write(fileId, content, true);
            // The change event is published only after the write returns; a failed write throws
            // first and nothing is announced.
            _bus.Publish(new ImageChangedEvent<Workout>(workout));
            return fileId;
        }

        /// <summary>
        /// Asynchronously saves the image file, overwriting any existing image.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <param name="content">The image binary content.</param>
        /// <returns>A <see cref="Task"/> that returns the <see cref="IFileId"/> of the file that was written to.</returns>
        public async Task<IFileId> WriteImageAsync(Workout workout, byte[] content)
        {
            if (workout == null)
                throw new ArgumentNullException(nameof(workout));

            var fileId = workout.GetImageFileId();
            await _fileStore.WriteAsync(fileId, content, true);
            // The event is published on whatever thread the awaited write resumes on.
            _bus.Publish(new ImageChangedEvent<Workout>(workout));
            return fileId;
        }
    }
}
