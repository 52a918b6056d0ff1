/*
 * Raised when decrypting a workout file through the corrupted-file workaround fails; the message
 * names the workout.
 */
namespace ElneTia.Client.Exceptions
{
	using System;

	public class DecryptCorruptedWorkoutFileFailedException : Exception
	{
		public DecryptCorruptedWorkoutFileFailedException(string workoutInfo, Exception innerException)
			: base($"Failed to decrypt workout file for workout {workoutInfo} using the corrupted file workaround.", innerException)
		{
		}
	}
}
