namespace ElneTia.Devices.HAL.ANT
{
	/// <summary>
	/// Every flag starts false, so a page that is never filled in reports no features at all.
	/// </summary>
	public class AdvancedCapabilitiesPageContent
	{
		/// <summary>
		/// Power meter does not specify a valid crank length (and attempts to auto calculate a crank
		/// length based on accumulated torque).  We should not recommend a crank length or a cad
		/// only calibration if this flag is present
		/// </summary>
		public bool UsingDefaultCrankLength = false;

		/// <summary>
		/// Power meter requires a crank length calibration of some sort (crank length specification,
		/// auto crank length calibration, or both).  If this device was able to transmit a manufacturers
		/// calibration specific data page and we are able to determine that a calibration is not required
		/// then this flag should be set to false.
		/// </summary>
		public bool RequiresCrankLength = false;

		/// <summary>
		/// The "Supported" flags say what the meter can do; the matching "Enabled" flags below say
		/// what is switched on.
		/// </summary>
		public bool TransmitAt4HzSupported = false;
		public bool TransmitAt8HzSupported = false;
		public bool AutoZeroSupported = false;
		public bool AutoCrankLengthSupported = false;
		public bool TorqueEffectivenessAndPedalSmoothnessPagesSupported = false;
		public bool GarminOnly_PowerPhaseSupported = false;
		public bool GarminOnly_PlatformCenterOffsetSupported = false;
		public bool GarminOnly_RiderPositionSupported = false;

		public bool TransmitAt4HzEnabled = false;
		public bool TransmitAt8HzEnabled = false;
		public bool AutoZeroEnabled = false;
		public bool AutoCrankLengthEnabled = false;
		public bool TorqueEffectivenessAndPedalSmoothnessPagesEnabled = false;
		public bool GarminOnly_PowerPhaseEnabled = false;
		public bool GarminOnly_PlatformCenterOffsetEnabled = false;
		public bool GarminOnly_RiderPositionEnabled = false;
	}
}
