/*
 * File-store ids and summary updates for WorkoutRecord. The data file sits in a folder named after
 * the record Id, while the image and map images sit directly in the WorkoutRecords container. Map
 * images exist only for outside rides and carry their pixel size in the file name. UpdateFrom
 * copies the tick count and interval metrics onto the record, resets both of its states to
 * Unknown, and adjusts its client support level according to whether the ride is complete.
 */
namespace ElneTia.Client.Extensions
{
	using System;
	using System.Linq;
	using ElneTia.Client.Domain;
	using ElneTia.Extensions;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Enum;
	using ElneTia.Shared.Services.Services;

	public static class WorkoutRecordExtensions
	{
		public static IFileId GetDataFileId(this WorkoutRecord item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));
			return new FileId(SpecialFolder.WorkoutRecords.ToContainer(), $"{item.Id}/workoutdata.txt");
		}

		public static IFileId GetImageFileId(this WorkoutRecord item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));
			return new FileId(SpecialFolder.WorkoutRecords.ToContainer(), $"{item.Id}.png");
		}

		public static IFileId GetOutsideImageFileId(this WorkoutRecord item, ImageSize size)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (!item.IsOutside)
			{
				throw new ArgumentException("WorkoutRecord is not an outside ride", nameof(item));
			}

			// Example: Id 42 with a 300 by 200 size gives "42_map_300x200.png", so each size is
			// stored as a separate file.
			return new FileId(SpecialFolder.WorkoutRecords.ToContainer(), $"{item.Id}_map_{size.Width}x{size.Height}.png");
		}

		public static void UpdateFrom(
			this WorkoutRecord item,
			IWorkoutData[] data,
			IIntervalData workoutInterval,
			IExtendInterval[] extendIntervals,
			bool isRideComplete,
			ClientSupportLevel workoutClientSupportLevel)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			if (workoutInterval == null)
			{
				throw new ArgumentNullException(nameof(workoutInterval));
			}

			if (extendIntervals == null)
			{
				throw new ArgumentNullException(nameof(extendIntervals));
			}

			// One less than the sample count, floored at zero: 600 samples give 599, and an empty
			// array gives 0 rather than -1.
			item.TotalTicks = Math.Max(0, data.Length - 1);
			item.AveragePower = workoutInterval.AveragePower;
			item.NormalizedPower = workoutInterval.NormalizedPower;
			item.Kj = workoutInterval.Kilojoules;
			item.Tss = workoutInterval.TrainingStressScore;
			item.IntensityFactor = workoutInterval.IntensityFactor;
			item.State = WorkoutRecordClientState.Unknown;
			item.SynchronizationState = SynchronizationState.Unknown;

			// This is a little bit of a hack, but when extending an interval the workout is no longer supported
			// Once the completed workout is saved take that as gospel.
			if (!isRideComplete && extendIntervals.Any() && item.ClientSupportLevel < ClientSupportLevel.NotSupported)
			{
				item.ClientSupportLevel = ClientSupportLevel.NotSupported;
			}
			
			// When the ride is complete, a record left at NotSupported, for example by an extended
			// interval during an earlier call, takes the workout's own level. Any other level is
			// left as it is.
			if (isRideComplete && item.ClientSupportLevel == ClientSupportLevel.NotSupported)
			{
				item.ClientSupportLevel = workoutClientSupportLevel;
			}
		}
	}
}
