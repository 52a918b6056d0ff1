namespace ElneTia.Client.EventHandlers
{
	using System;
	using ElneTia.Client.Domain;
	using ElneTia.Client.Extensions;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Repository;
	using ElneTia.Interfaces.Repository.EventHandler;

	public class WorkoutDeletedEventHandler : IDeletedEventHandler<Workout>
	{
		public WorkoutDeletedEventHandler(IFileStore fileStore)
		{
			FileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
		}

		public IFileStore FileStore { get; }

		public void OnDeleted(ICanDelete<Workout> repository, Workout entity)
		{
			// The entity is not null-checked here; GetDataFileId throws ArgumentNullException for
			// a null workout before any file is deleted.
			FileStore.Delete(entity.GetDataFileId());
			FileStore.Delete(entity.GetImageFileId());
		}
	}
}
