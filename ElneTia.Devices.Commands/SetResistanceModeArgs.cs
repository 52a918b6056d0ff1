/*
 * Holds the device id and resistance scale; ToString prints them as "-DeviceId id -Scale s".
 */
namespace ElneTia.Devices.Commands
{
	public class SetResistanceModeArgs
	{
		public virtual string DeviceId { get; set; }
		public virtual float Scale { get; set; }

		public override string ToString()
		{
			return $"-DeviceId {DeviceId} -Scale {Scale}";
		}
	}
}
