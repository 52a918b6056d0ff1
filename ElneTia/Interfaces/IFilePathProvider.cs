/*
 * Turns a file id into a path; both are marked not null.
 */
using JetBrains.Annotations;

namespace ElneTia.Interfaces
{
	public interface IFilePathProvider
	{
		[NotNull]
		string GetPath([NotNull]IFileId fileId);
	}
}
