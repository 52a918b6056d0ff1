/*
 * Possible outcomes of a sign-in attempt, including a separate conflict case.
 */
namespace ElneTia.Client.Interfaces
{
    public enum AuthenticationResult
    {
        Authorized,
        Denied,
        Error,
        Unauthorized,
        TrainingPeaksConflict
    }
}
