/*
 * One course point: a whole-number FTP percent and a number of seconds.
 */
namespace ElneTia.Interfaces
{
	public interface ICourseData
	{
		int FtpPercent { get; }
		int Seconds { get; }
	}
}
