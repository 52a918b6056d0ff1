/*
 * Builds the same image id as WorkoutExtensions.GetImageFileId, but from a bare workout id instead
 * of a Workout instance.
 */
namespace ElneTia.Client.Extensions
{
	using ElneTia.Extensions;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Enum;

	public static class WorkoutHelpers
	{
		public static IFileId GetImageFileId(int workoutId)
		{
			return new FileId(SpecialFolder.Workouts.ToContainer(), $"{workoutId}.png");
		}
	}
}
