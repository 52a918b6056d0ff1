/*
 * A named course interval from Start to End, with its starting target power given as a percent.
 */
namespace ElneTia.Interfaces
{
	public interface ICourseIntervalData
	{
		int Start { get; }
		int End { get; }
		string Name { get; }
		bool IsFake { get; }
		bool TestInterval { get; }
		double StartTargetPowerPercent { get; }
	}
}
