/*
 * Stores files addressed by IFileId. Callers can copy, move, delete, check existence, length and
 * last update, and list the files of a container. Reads come as a string, bytes, a stream or
 * lines. Writes take a string, bytes or a stream, and most have a Task-based form; there is also a
 * gzip write. Every write and append returns a string and takes skipBackup, which is true by
 * default. Invoke runs a callback against an IFileContext for one file and can return its result.
 * Close takes one file id, next to appends named to leave their stream open, and Dispose covers
 * the whole store.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace ElneTia.Interfaces
{
	public interface IFileStore : IDisposable
	{
		void Close(IFileId fileId);
		void Copy(IFileId source, IFileId destination, bool overwrite);
		void Delete(IFileId fileId);
		void Move(IFileId source, IFileId destination);
		bool FileExists(IFileId fileId);
		IFileId[] GetFiles(string container, string searchPattern = null);
		long GetLength(IFileId fileId);
		DateTime GetLastUpdated(IFileId fileId);
		Task<string> WriteAsync(IFileId fileId, Stream contents, bool skipBackup = true);
		string Write(IFileId fileId, string contents, bool skipBackup = true);
		Task<string> WriteAsync(IFileId fileId, string contents, bool skipBackup = true);
		string Write(IFileId fileId, byte[] contents, bool skipBackup = true);
		Task<string> WriteAsync(IFileId fileId, byte[] contents, bool skipBackup = true);
		string WriteGZip(IFileId fileId, string contents, bool skipBackup = true);
		string AppendAndLeaveStreamOpen(IFileId fileId, string content, bool skipBackup = true);
		Task<string> AppendAndLeaveStreamOpenAsync(IFileId fileId, string content, bool skipBackup = true);
		string AppendLineAndLeaveStreamOpen(IFileId fileId, string content, bool skipBackup = true);
		Task<string> AppendLineAndLeaveStreamOpenAsync(IFileId fileId, string content, bool skipBackup = true);
		string ReadString(IFileId fileId);
		byte[] ReadArray(IFileId fileId);
		Stream ReadStream(IFileId fileId);
		string[] ReadLines(IFileId fileId);
		void Invoke(IFileId fileId, Action<IFileContext> action);
		T Invoke<T>(IFileId fileId, Func<IFileContext, T> func);
	}
}
