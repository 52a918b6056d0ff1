using System;
using Newtonsoft.Json;

namespace ElneTia.Model;

/// <remarks>Abbreviated in order to minimize JSON size since at any given time an athlete could potentially have tens of thousands of these on the device.</remarks>
public class WorkoutPointModel
{
    /// <summary>
    /// Time keeps its full name while the other series fields use one letter, so every point that
    /// carries a time pays the longer key.
    /// </summary>
    [JsonProperty("Time")]
    public DateTime? Time { get; set; }

    /// <summary>
    /// Tick is not nullable, so it is always written; the spin-up trim compares ticks against this
    /// position.
    /// </summary>
    [JsonProperty("T")]
    public int Tick { get; set; }

    [JsonProperty("W")]
    public int? Watts { get; set; }

    [JsonProperty("C")]
    public int? Cadence { get; set; }

    [JsonProperty("H")]
    public int? HeartRate { get; set; }

    [JsonProperty("D")]
    public double? Distance { get; set; }

    [JsonProperty("S")]
    public double? Speed { get; set; }

    [JsonProperty("Q")]
    public double? Torq { get; set; }

    [JsonProperty("A")] 
    public double? TargetPower { get; set; }

    [JsonProperty("Lat")]
    public double? Latitude { get; set; }

    [JsonProperty("Lng")]
    public double? Longitude { get; set; }

    [JsonProperty("Alt")]
    public double? Altitude { get; set; }

    [JsonProperty("Temp")]
    public double? Temperature { get; set; }

    [JsonProperty("G")]
    public double? Grade { get; set; }

    /// <summary>
    /// Status is written by its full name on every point.
    /// </summary>
    [JsonProperty("Status")]
    public WorkoutPointModelStatus Status { get; set; }
}
