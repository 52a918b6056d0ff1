/*
 * Holds a set of Supported flags and a matching set of Enabled flags for five capabilities, each
 * starting false until whatever code fills the page sets it.
 */
namespace ElneTia.Devices.HAL.ANT
{
	public class AdvancedCapabilities2PageContent
	{
		public bool TransmitAt4HzSupported = false;
		public bool TransmitAt8HzSupported = false;
		public bool PowerPhaseSupported = false;
		public bool PlatformCenterOffsetSupported = false;
		public bool RiderPositionSupported = false;

		public bool TransmitAt4HzEnabled = false;
		public bool TransmitAt8HzEnabled = false;
		public bool PowerPhaseEnabled = false;
		public bool PlatformCenterOffsetEnabled = false;
		public bool RiderPositionEnabled = false;
	}
}
