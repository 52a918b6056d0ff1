/*
 * A persisted manufacturer record with an integer primary key, a name and an update time. ToString
 * puts all three on one line.
 */
namespace ElneTia.Client.Domain
{
	using System;
	using SQLite;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Attributes;
	using PreserveAttribute = ElneTia.Interfaces.Attributes.PreserveAttribute;

	[Preserve(AllMembers = true)]
	public class AntManufacturer : IEntity<int>, IUpdatable
	{
		[PrimaryKey]
		public int Id { get; set; }

		public string Name { get; set; }

		public DateTime Updated { get; set; }

		public override string ToString()
		{
			return $"Id: {Id}, Name:{Name}, Updated {Updated}";
		}
	}
}
