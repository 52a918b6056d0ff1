/*
 * Same shape as ICourseData, but the FTP percent can be fractional.
 */
namespace ElneTia.Interfaces
{
	public interface ICourseDataVerbose
	{
		float FtpPercent { get; }
		int Seconds { get; }
	}
}
