/*
 * Stores a non-ERG trainer mode on TrainerSettings.Mode as text of the form prefix:value, and
 * reads it back. SetMode writes "Resistance:<scale>" or "Standard:<level number>" in the invariant
 * culture, and GetMode parses the same two shapes. A mode of any other kind is stored as null.
 * Blank text, an unknown prefix or an undefined level reads back as null.
 */
namespace ElneTia.Client.Extensions
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using ElneTia.Client.Domain;
	using ElneTia.Devices.Client.Interfaces.Devices;
	using ElneTia.Devices.Client.TrainerModes;
	using ElneTia.Shared.Services.Interfaces.Enums;

	public static class TrainerModeHelpers
	{
		private const string ResistancePrefix = "Resistance";
		private const string StandardPrefix = "Standard";

		public static ITrainerMode GetMode(this TrainerSettings settings)
		{
			return TryParseNonErgMode(settings.Mode);
		}

		public static void SetMode(this TrainerSettings settings, ITrainerMode mode)
		{
			settings.Mode = FormatNonErgModeForPersistence(mode);
		}

		[SuppressMessage("Minor Code Smells", "S109:Magic numbers should not be used", Justification = "Hardcoded mode prefix used.")]
		private static ITrainerMode TryParseNonErgMode(string mode)
		{
			if (string.IsNullOrWhiteSpace(mode))
			{
				return null;
			}

			// Only the first two parts are read. Text with a known prefix but no colon fails on
			// bits[1] with IndexOutOfRangeException, and a non-numeric value throws
			// FormatException; in neither case does it return null.
			var bits = mode.Split(':');
			switch (bits[0])
			{
				case ResistancePrefix:
					return new ResistanceMode(float.Parse(bits[1], CultureInfo.InvariantCulture));
				case StandardPrefix:
					
					var number = int.Parse(bits[1], CultureInfo.InvariantCulture);
					// Numbers not defined in StandardLevel reach the break and return null.
					if (Enum.IsDefined(typeof(StandardLevel), number))
					{
						return new StandardMode((StandardLevel)number);
					}

					break;
				default:
					return null;
			}

			return null;
		}

		private static string FormatNonErgModeForPersistence(ITrainerMode mode)
		{
			var resistanceMode = mode as IResistanceMode;
			if (resistanceMode != null)
			{
				// The resistance check comes first, so a mode implementing both interfaces is
				// stored as resistance.
				return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", ResistancePrefix, resistanceMode.Scale);
			}

			var standardMode = mode as IStandardMode;
			if (standardMode != null)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", StandardPrefix, (int)standardMode.Level);
			}

			return null;
		}
	}
}
