/*
 * Reports facts about the device and the app build: OS, platform, device name, culture, versions,
 * display density and idiom, plus an iPhone X check.
 */
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;

namespace ElneTia.Interfaces
{
	public interface ISystemInfoProvider
	{
		string Channel { get; }
		string DeviceName { get; }
		double DisplayDensity { get; }
		CultureInfo InstalledCulture { get; }
		string Os { get; }
		string Platform { get; }
		string PlatformAlias { get; }
		string Version { get; }
		string DisplayableVersion { get; }
		string Idiom { get; }

		/// <summary>
		/// UsedImplicitly marks GetLogAttributes as reached without direct calls; it returns
		/// attributes for logs.
		/// </summary>
		[UsedImplicitly]
		IDictionary<string, string> GetLogAttributes();
		bool IsiPhoneX();
	}
}
