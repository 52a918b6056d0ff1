/*
 * A value type describing a device by ids, name, type text and category, plus a list of its
 * readings. Copies of the struct share the same list instance.
 */
namespace ElneTia.Client.Domain
{
	using System.Collections.Generic;
	using ElneTia.Devices.Client.Interfaces.Enum;

	public struct DeviceInfo
	{
		public string Id { get; set; }

		public string FriendlyId { get; set; }

		public string Name { get; set; }

		public string DeviceType { get; set; }

		public DeviceCategory Category { get; set; }

		public IList<DeviceData> DeviceData { get; set; }
	}
}
