/*
 * A persisted device record keyed by a string Id, holding its sensor type and optional
 * manufacturer and model ids, either of which may be null.
 */
namespace ElneTia.Client.Domain
{
	using SQLite;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Attributes;
	using PreserveAttribute = ElneTia.Interfaces.Attributes.PreserveAttribute;
	using ElneTia.Shared.Services.Interfaces.Enums;

	[Preserve(AllMembers = true)]
	public class CachedDevice : IEntity<string>
	{
		[PrimaryKey]
		public string Id { get; set; }

		public SensorType SensorType { get; set; }

		public int? AntManufacturerId { get; set; }

		public int? AntModelId { get; set; }
	}
}
