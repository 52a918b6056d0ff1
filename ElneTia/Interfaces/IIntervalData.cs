/*
 * Stats for one workout interval, running from Start to End. Its name, bounds, fake and test flags
 * and start target power are read-only. The end target power and the measured figures, such as
 * power, heart rate, distance and stress score, can be set, so they can be filled in after the
 * interval exists.
 */
namespace ElneTia.Interfaces
{
	public interface IIntervalData
	{
		int Start { get; }
		int End { get; }
		string Name { get; }
		bool IsFake { get; }
		bool TestInterval { get; }
		int StartTargetPower { get; }
		int EndTargetPower { get; set; }
		double Kilojoules { get; set; }
		int AverageCadence { get; set; }
		int AverageHeartRate { get; set; }
		int AveragePower { get; set; }
		int AverageTargetPower { get; set; }
		int NormalizedPower { get; set; }
		double TrainingStressScore { get; set; }
		double IntensityFactor { get; set; }
		int ActiveDuration { get; set; }
		double Distance { get; set; }
		double SpeedAvg { get; set; }
		double SpeedMax { get; set; }
		double ElevationGain { get; set; }
		int EffectivePowerTicks { get; set; }
	}
}
