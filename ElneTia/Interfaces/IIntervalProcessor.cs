/*
 * ProcessNext takes workout samples one by one and Complete finishes the processing; both return
 * interval arrays. The two observables carry updated and completed arrays.
 */
using System;

namespace ElneTia.Interfaces
{
	public interface IIntervalProcessor
	{
		IIntervalData[] Intervals { get; }
		IIntervalData[] ProcessNext(IWorkoutData data);
		IIntervalData[] Complete();
		IIntervalData WorkoutInterval { get; }
		IObservable<IIntervalData[]> IntervalDataUpdated { get; }
		IObservable<IIntervalData[]> IntervalDataCompleted { get; }
	}
}
