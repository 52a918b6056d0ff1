/*
 * Data-only workout record in the V3 shape. Here Data is a structured JsonFullStoragePackageModel
 * rather than a string, most metrics and WorkoutId are nullable, and an optional OutsideInfoModel
 * is defined alongside it.
 */
using System;
using Newtonsoft.Json;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Model.V3;

public class WorkoutRecordModel
{
    public Guid Id { get; set; }
    public string AppVersion { get; set; }
    public double? AveragePower { get; set; }
    public ClientSupportLevel ClientSupportLevel { get; set; }
    public JsonFullStoragePackageModel Data { get; set; }
    public DateTime DateTime { get; set; }
    public double? Distance { get; set; }
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// Only Ftp is clamped to the short range by the converter; OriginalFtp has no converter
    /// attached.
    /// </summary>
    [JsonConverter(typeof(JsonConverters.IntToShortConverter))]
    public short Ftp { get; set; }
    public short? OriginalFtp { get; set; }
    public double? IntensityFactor { get; set; }
    /// <summary>
    /// Refers to the V3 IntervalModel, whose metrics are nullable.
    /// </summary>
    public IntervalModel[] Intervals { get; set; }
    public bool IsFavorite { get; set; }
    public double? Kj { get; set; }
    public int MemberId { get; set; }
    public double? NormalizedPower { get; set; }
    public string Notes { get; set; }
    public string Os { get; set; }
    public OutsideInfoModel OutsideInfo { get; set; }
    public JsonPackageModel Package { get; set; }
    public string PowerSource { get; set; }
    public double? Tss { get; set; }
    public DateTime Updated { get; set; }
    public int? WorkoutId { get; set; }
}

/// <summary>
/// Every member is nullable or a string, so each one may be absent.
/// </summary>
public class OutsideInfoModel
{
    public TimeSpan? ActiveDuration { get; set; }
    public double? AverageSpeed { get; set; }
    public double? ElevationGain { get; set; }
    public double? MaxSpeed { get; set; }
    public string Source { get; set; }
    public string WorkoutName { get; set; }
}
