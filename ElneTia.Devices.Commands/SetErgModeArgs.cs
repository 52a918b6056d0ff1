/*
 * Holds the device id and power for ERG mode; ToString prints them as "-DeviceId id -Power n".
 */
namespace ElneTia.Devices.Commands
{
	public class SetErgModeArgs
	{
		public virtual string DeviceId { get; set; }
		public virtual ushort Power { get; set; }

		public override string ToString()
		{
			return $"-DeviceId {DeviceId} -Power {Power}";
		}
	}
}
