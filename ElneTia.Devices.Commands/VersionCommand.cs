/*
 * Holds the Detailed flag. Exec does nothing and always reports success, and ToStringFull prints,
 * for example, "version True".
 */
using ElneTia.Devices.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
	public class VersionCommand : AbstractCommandDefinition
	{
		public override string Name
		{
			get
			{
				return "version";
			}
		}

		public bool Detailed { get; set; }

		public override bool Exec()
		{
			return true;
		}

		public override string ToStringFull()
		{
			return $"{Name} {Detailed}";
		}
	}
}
