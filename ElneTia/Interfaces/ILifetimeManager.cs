/*
 * Holds disposables registered in bulk; Deregister can also dispose the item.
 */
using System;

namespace ElneTia.Interfaces
{
	public interface ILifetimeManager : IDisposable
	{
		void Deregister(IDisposable item, bool dispose = false);
		void Register(params IDisposable[] items);
	}
}
