/*
 * An interval extension: its start, its duration, and whether it is applied or to be undone.
 */
namespace ElneTia.Interfaces
{
	public interface IExtendInterval
	{
		int Start { get; }
		int Duration { get; }
		bool Applied { get;}
		bool Undo { get; }
	}
}
