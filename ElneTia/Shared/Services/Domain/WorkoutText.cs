/*
 * Describes on-screen text shown from a start tick for a number of ticks, with position offsets,
 * font size and color.
 */
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Shared.Services.Domain
{
    [Preserve(AllMembers = true)]
    public class WorkoutText : IWorkoutText
    {
        /// <summary>
        /// Shared instance whose fields are all zero, false or null. The class is mutable, so
        /// changing its properties affects every user of Empty.
        /// </summary>
        public static readonly IWorkoutText Empty = new WorkoutText();

        public int StartTicks { get; set; }
        public int DurationTicks { get; set; }
        public string Text { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int FontSize { get; set; }
        public int FontColor { get; set; }
        public bool IsInstructionalText { get; set; }
    }
}
