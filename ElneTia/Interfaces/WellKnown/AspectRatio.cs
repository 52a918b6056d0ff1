namespace ElneTia.Interfaces.WellKnown
{
	/// <summary>
	/// Common values for Aspect Ratios; 
	/// NOTE: This is represented as H/W
	///	Used to set the bounds of layover images
	/// </summary>
	public struct AspectRatio
	{
		/// <summary>
		/// Stored as height over width; for example, 16:9 gives 9 / 16 = 0.5625.
		/// </summary>
		public const double _16_9 = 9d / 16d;
		public const double _4_3 = 3d / 4d;
		public const double _18_9 = 9d / 18d;
		public const double _21_9 = 9d / 21d;
		/// <summary>
		/// Rounded literal, about 10 / 36.
		/// </summary>
		public const double _36_10 = 0.2778;
	}
}
