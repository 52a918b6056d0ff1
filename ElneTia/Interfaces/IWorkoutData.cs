/*
 * One workout sample at a tick count. Readings such as power, cadence, heart rate and speed are
 * nullable, so each one can be missing, and HasValues and HasInputValues flag whether there are
 * readings.
 */
namespace ElneTia.Interfaces
{
	public interface IWorkoutData
	{
		int Ticks { get; }
		int? Cadence { get; }
		double Distance { get; set; }
		int? HeartRate { get; }
		int Intensity { get; set; }
		int? Power { get; }
		double? Speed { get; }
		int TargetHeartRate { get; }
		int? TargetPower { get; }
		int? StartTargetPower { get; }
		bool HasValues { get; }
		bool HasInputValues { get; }
	}
}
