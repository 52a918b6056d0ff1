/*
 * Immutable result of the nearest-tick lookup: a whole tick and the screen X where it is drawn.
 */
namespace ElneTia.Client.Plots
{
    public class NearestTickResult
    {
        public NearestTickResult(double screenPositionX, int tick)
        {
            ScreenPositionX = screenPositionX;
            Tick = tick;
        }

        public double ScreenPositionX { get; }
        public int Tick { get; }
    }
}
