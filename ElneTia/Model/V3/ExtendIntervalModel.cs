/*
 * Data-only record of three ints: an id, a start and a duration.
 */
namespace ElneTia.Model.V3;

public class ExtendIntervalModel
{
    public int Id { get; set; }
    public int Start { get; set; }
    public int Duration { get; set; }
}
