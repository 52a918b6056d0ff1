/*
 * Cleans up after a WorkoutRecord has been deleted from a repository. It removes the record's data
 * file and image file from the file store and then writes a log line naming the record's Id.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;
using ElneTia.Interfaces.Repository.EventHandler;

namespace ElneTia.Client.Desktop.EventHandlers
{
    public class WorkoutRecordDeletedEventHandler : IDeletedEventHandler<WorkoutRecord>
    {
        private readonly FileLogWriter _logWriter;
        private readonly IFileStore _fileStore;

        public WorkoutRecordDeletedEventHandler(IFileStore fileStore, IFileLogger fileLogger)
        {
            // The logger is checked on its own because it is not stored; it only seeds the
            // FileLogWriter tagged with this handler's runtime type.
            if (fileLogger == null)
                throw new ArgumentNullException(nameof(fileLogger));
            _fileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
            _logWriter = new FileLogWriter(fileLogger, GetType());
        }

        public void OnDeleted(ICanDelete<WorkoutRecord> repository, WorkoutRecord entity)
        {           
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (repository == null)
                throw new ArgumentNullException(nameof(repository)); 

            // The data file is removed before the image file, and the log line comes last, so if
            // either Delete throws, nothing is logged. The repository argument is only
            // null-checked.
            _fileStore.Delete(entity.GetDataFileId());
            _fileStore.Delete(entity.GetImageFileId());
            _logWriter.WriteLine($"Deleted WorkoutRecord[{entity.Id}]");
        }
    }
}
