/*
 * Data-only interval record spanning StartTick to EndTick, with a name, a duration and summary
 * metrics. Unlike the V3 version, every metric is non-nullable, so a missing value reads as 0.
 */
using System;

namespace ElneTia.Model.V2
{
	public class IntervalModel
	{
		public int Id { get; set; }
		public int TypeId { get; set; }
		public int StartTick { get; set; }
		public int EndTick { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public TimeSpan Duration { get; set; }
		public int Kj { get; set; }
		public double Tss { get; set; }
		public int NormalizedPower { get; set; }
		public int AveragePower { get; set; }
		public int AverageTargetPower { get; set; }
		public int AverageCadence { get; set; }
		public int AverageHeartRate { get; set; }
		public bool IsCustom { get; set; }
	}
}
