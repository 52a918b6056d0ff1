/*
 * Supplies Rx schedulers: a default one and one for the main thread.
 */
using System.Reactive.Concurrency;

namespace ElneTia.Interfaces
{
	public interface ISchedulerProvider
	{
		IScheduler Default { get; }
		IScheduler MainThreadScheduler { get; }
	}
}
