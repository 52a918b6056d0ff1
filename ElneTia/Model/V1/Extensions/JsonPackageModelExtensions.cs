using System.Linq;
using Newtonsoft.Json.Linq;
using ElneTia.Model.Enums;

namespace ElneTia.Model.V1.Extensions
{
	/// <summary>
	/// Helpers that edit a package in place.
	/// </summary>
	public static class JsonPackageModelExtensions
	{
		/// <summary>
		/// Trims the datapoints at the end that extend the workout (Spinup)
		/// </summary>
		public static void Trim(this JsonPackageModel package)
		{
			// Max throws on an empty WorkoutFilePoints; every data point past the last file tick
			// is dropped, e.g. max 600 keeps ticks up to 600.
			var maxTick = package.WorkoutFilePoints.Max(x => x.T);
			package.DataList = package.DataList.Where(x => x._ticks <= maxTick).ToList();
			package.WeightedDataList = package.WeightedDataList.Where(x => x._ticks <= maxTick).ToList();
		}
	}
}
