/*
 * Groups comparers for ordering WorkoutModel items by name, update time, TotalTicks, intensity
 * factor or TSS. Each comparer returns a negative, zero or positive result, and each descending
 * variant swaps its arguments.
 */
using System;

namespace ElneTia.Client.Desktop.Models {
	public class WorkoutModelSortFuncs {
		/// <summary>
		/// Unlike the others, this field is writable, and WorkoutFilterModel replaces it with a
		/// comparer that can pin ramp tests first.
		/// </summary>
		public Func<WorkoutModel, WorkoutModel, int> NameAscending = (lhs, rhs) => string.Compare(lhs.Name, rhs.Name, StringComparison.Ordinal);
		public readonly Func<WorkoutModel, WorkoutModel, int> NameDescending = (lhs, rhs) => string.Compare(rhs.Name, lhs.Name, StringComparison.Ordinal);
		public readonly Func<WorkoutModel, WorkoutModel, int> UpdatedAscending = (lhs, rhs) => DateTime.Compare(lhs.Updated, rhs.Updated);
		public readonly Func<WorkoutModel, WorkoutModel, int> UpdatedDescending = (lhs, rhs) => DateTime.Compare(rhs.Updated, lhs.Updated);
		public readonly Func<WorkoutModel, WorkoutModel, int> DurationAscending = (lhs, rhs) => lhs.TotalTicks.CompareTo(rhs.TotalTicks);
		public readonly Func<WorkoutModel, WorkoutModel, int> DurationDescending = (lhs, rhs) => rhs.TotalTicks.CompareTo(lhs.TotalTicks);
		public readonly Func<WorkoutModel, WorkoutModel, int> IntensityFactorAscending = (lhs, rhs) => lhs.IntensityFactor.CompareTo(rhs.IntensityFactor);
		public readonly Func<WorkoutModel, WorkoutModel, int> IntensityFactorDescending = (lhs, rhs) => rhs.IntensityFactor.CompareTo(lhs.IntensityFactor);
		public readonly Func<WorkoutModel, WorkoutModel, int> TssAscending = (lhs, rhs) => lhs.Tss.CompareTo(rhs.Tss);
		public readonly Func<WorkoutModel, WorkoutModel, int> TssDescending = (lhs, rhs) => rhs.Tss.CompareTo(lhs.Tss);
	}
}
