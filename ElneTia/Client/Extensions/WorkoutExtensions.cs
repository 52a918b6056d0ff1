/*
 * Workout helpers on the client: an integer computed from average FTP percent and rider FTP, and
 * the file-store ids of a workout's data and image files.
 */
namespace ElneTia.Client.Extensions
{
	using System;
	using ElneTia.Client.Domain;
	using ElneTia.Extensions;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Enum;

	/// <summary>
	/// ElneTia.Client specific workout extensions.
	/// </summary>
	public static class WorkoutExtensions
	{
		public static int Kj(this Workout workout, int riderFtp)
		{
			// Example: AverageFtpPercent 75 with riderFtp 280 gives 0.75 × 280 = 210. Math.Round
			// uses banker's rounding by default, so a result of exactly .5 goes to the nearest
			// even integer.
			return (int)Math.Round((workout.AverageFtpPercent / 100d) * riderFtp);
		}

		public static IFileId GetDataFileId(this Workout item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			// The data and image ids share the Workouts container and the workout Id, and differ
			// only by the .txt or .png extension.
			return new FileId(SpecialFolder.Workouts.ToContainer(), $"{item.Id}.txt");
		}

		public static IFileId GetImageFileId(this Workout item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			return new FileId(SpecialFolder.Workouts.ToContainer(), $"{item.Id}.png");
		}
	}
}
