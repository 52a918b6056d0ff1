/*
 * Picks a file persistor by type or by string id; either result may be null. It reads items from
 * data or files and writes items to files. Writes come in a plain form and a Task form, and
 * WriteCompleted is an observable of file ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace ElneTia.Interfaces
{
	public interface IMasterPersistor
	{
		[CanBeNull]
		TPersistor GetPersistor<TPersistor, T>() where TPersistor : class, IFilePersistor<T>;
		[CanBeNull]
		IFilePersistor GetPersistor(string id);
		T Read<T>(string data);
		object Read(string data);
		IEnumerable<object> Read(IFileId fileId);
		void Write<T>(IFileId fileId, params T[] items);
		IObservable<IFileId> WriteCompleted { get; }
		Task WriteAsync<T>(IFileId fileId, params T[] items);
	}
}
