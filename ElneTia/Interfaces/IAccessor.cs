/*
 * Looks up objects by type, either one or all matches, and CanGet tells whether a type can be got.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Interfaces
{
	public interface IAccessor
	{
		object Get(Type type);
		T Get<T>() where T : class;
		IEnumerable<T> GetAll<T>() where T : class;
		IEnumerable<object> GetAll(Type type);
		bool CanGet(Type type);
		bool CanGet<T>() where T : class;
	}
}
