/*
 * Same interval shape as V2, but every metric is nullable, so a value missing from the input stays
 * null instead of reading as 0.
 */
using System;

namespace ElneTia.Model.V3;

public class IntervalModel
{
    public int Id { get; set; }
    public int TypeId { get; set; }
    public int StartTick { get; set; }
    public int EndTick { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public TimeSpan Duration { get; set; }
    public int? AverageCadence { get; set; }
    public int? AverageHeartRate { get; set; }
    public int? NormalizedPower { get; set; }
    public int? AveragePower { get; set; }
    public int? AverageTargetPower { get; set; }
    public int? Kj { get; set; }
    public double? Tss { get; set; }
    public bool IsCustom { get; set; }
}
