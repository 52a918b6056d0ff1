/*
 * Data-only workout record in the V2 shape, holding a raw Data string, a Package object, summary
 * metrics, V2 intervals and device details.
 */
using System;
using Newtonsoft.Json;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Model.V2
{
	public class WorkoutRecordModel
	{
		public Guid Id { get; set; }

		public string AppVersion { get; set; }

		public double AveragePower { get; set; }
		public ClientSupportLevel ClientSupportLevel { get; set; }

		public string Data { get; set; }

		public DateTime DateTime { get; set; }

		public double Distance { get; set; }

		public TimeSpan Duration { get; set; }

		/// <summary>
		/// The converter clamps Ftp to the short range both when reading and when writing, so 40000
		/// in JSON reads as 32767.
		/// </summary>
		[JsonConverter(typeof(JsonConverters.IntToShortConverter))]
		public short Ftp { get; set; }
		
		public double IntensityFactor { get; set; }

		/// <summary>
		/// Resolves to the V2 IntervalModel in this namespace, whose metrics are non-nullable.
		/// </summary>
		public IntervalModel[] Intervals { get; set; }

		public bool IsFavorite { get; set; }

		public bool IsOutside { get; set; }

		public double Kj { get; set; }

		public int MemberId { get; set; }

		public double NormalizedPower { get; set; }

		public string Notes { get; set; }

		public string Os { get; set; }

		public JsonPackageModel Package { get; set; }

		public string PowerSource { get; set; }

		public double Tss { get; set; }

		public DateTime Updated { get; set; }

		public int WorkoutId { get; set; }
	}
}
