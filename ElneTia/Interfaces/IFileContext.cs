/*
 * Acts on the one file named by FileId, so its reads and writes take no id. IFileStore.Invoke
 * passes one of these to a callback.
 */
using System.IO;

namespace ElneTia.Interfaces
{
	public interface IFileContext
	{
		bool Exists { get; }
		IFileId FileId { get; }
		long Length { get; }
		void Delete();
		byte[] ReadArray();
		string[] ReadLines();
		Stream ReadStream();
		string ReadString();
		string Write(byte[] contents, bool skipBackup = true);
		string Write(string contents, bool skipBackup = true);
	}
}
