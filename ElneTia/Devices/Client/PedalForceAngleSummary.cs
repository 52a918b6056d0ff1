/*
 * Holds four pedal force angles in degrees and provides circular averaging for them. Both public
 * averaging helpers call CircularAverage, which averages the shorter way round the circle. The
 * binary-radian version works on a 256-step circle and converts its result to degrees. Equality
 * compares all four angles by value and requires the exact same runtime type.
 */
using System;

namespace ElneTia.Devices.Client
{
	public class PedalForceAngleSummary
	{
		public double StartAngleDegrees;

		public double EndAngleDegrees;

		public double StartPeakAngleDegrees;

		public double EndPeakAngleDegrees;

		public static double CircularAverageBinaryRadiansToDegrees(int binaryRadians1, int binaryRadians2)
		{
			return CircularAverage(binaryRadians1, binaryRadians2, 256.0) * 360.0 / 256.0;
		}

		public static double CircularAverageDegrees(double degrees1, double degree2)
		{
			return CircularAverage(degrees1, degree2, 360.0);
		}

		/// <summary>
		/// When the two values are more than half a circle apart, the smaller one is raised by a
		/// full circle before averaging, and the modulo wraps the result back. Example for 360: 350
		/// and 10 differ by 340, so 10 becomes 370, and (350 + 370) / 2 = 360 wraps to 0 rather
		/// than giving 180. A gap of exactly half a circle is not adjusted, so 0 and 180 give 90.
		/// </summary>
		private static double CircularAverage(double value1, double value2, double oneCircleIs)
		{
			if (Math.Abs(value1 - value2) > oneCircleIs / 2.0)
			{
				if (value1 < value2)
				{
					value1 += oneCircleIs;
				}
				else
				{
					value2 += oneCircleIs;
				}
			}
			return (value1 + value2) / 2.0 % oneCircleIs;
		}

		protected bool Equals(PedalForceAngleSummary other)
		{
			return StartAngleDegrees.Equals(other.StartAngleDegrees) && EndAngleDegrees.Equals(other.EndAngleDegrees) && StartPeakAngleDegrees.Equals(other.StartPeakAngleDegrees) && EndPeakAngleDegrees.Equals(other.EndPeakAngleDegrees);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((PedalForceAngleSummary)obj);
		}
	}
}
