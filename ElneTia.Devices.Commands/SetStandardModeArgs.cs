/*
 * Holds the device id and StandardLevel; ToString prints them as "-DeviceId id -Level name".
 */
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Commands
{
	public class SetStandardModeArgs
	{
		public virtual string DeviceId { get; set; }
		public virtual StandardLevel Level { get; set; }

		public override string ToString()
		{
			return $"-DeviceId {DeviceId} -Level {Level}";
		}
	}
}
