/*
 * Three volume levels used to choose a volume icon.
 */
namespace ElneTia.Client
{
    public enum VolumeIconVolume
    {
        Low,
        Mid,
        High
    }
}
