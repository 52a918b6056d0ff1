using System;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Client.Utilities
{
    public static class ColorHelpers
    {
        private static readonly Color GoodColor = new Color
        {
            R = (byte) 0,
            G = (byte) 255,
            B = (byte) 0,
            A = (byte) 255,
        };

        private static readonly Color BadColor = new Color
        {
            R = (byte) 227,
            G = (byte) 29,
            B = (byte) 26,
            A = (byte) 255
        };

        /// <summary>
        /// There's probably a bunch of different ways we could do this interpolation, maybe even with better "nuance" (such as
        /// hitting mid colors along the way)
        /// </summary>
        public static Color PowerBar(int current, int target)
        {
            // Within 4 of target, whether over or under, the bar is plain green.
            if (Math.Abs(target - current) < 5)
            {
                return GoodColor;
            }

            // Each point of difference adds 4%, capped at 100%. Off by 10 gives 0.4 and colour
            // (91, 165, 10). From 25 off, the bar is full red (227, 29, 26).
            var interpolation = (Math.Abs(target - current) * 4d).Clamp(double.MinValue, 100) / 100;

            return new Color
            {
                R = (byte) (Math.Round(GoodColor.R + (interpolation * (BadColor.R - GoodColor.R)))),
                G = (byte) (Math.Round(GoodColor.G + (interpolation * (BadColor.G - GoodColor.G)))),
                B = (byte) (Math.Round(GoodColor.B + (interpolation * (BadColor.B - GoodColor.B)))),
                A = 255
            };
        }
    }
}
