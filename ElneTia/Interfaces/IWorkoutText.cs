/*
 * Text shown on a workout, with colour, size, offsets and an instructional flag.
 */
namespace ElneTia.Interfaces
{
	public interface IWorkoutText
	{
		int FontColor { get; }
		int FontSize { get; }
		string Text { get; }
		int XOffset { get; }
		int YOffset { get; }
		bool IsInstructionalText { get; set; }
	}
}
