/*
 * Names the sound cues the client can play, including one for workout text.
 */
namespace ElneTia.Client
{
    public enum Sound 
    {
        Down,
        Up,
        WorkoutTextAppearing
    }
}
