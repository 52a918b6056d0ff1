/*
 * Names a file by an Id and a Container, both marked not null, plus a Name.
 */
using JetBrains.Annotations;

namespace ElneTia.Interfaces
{
	public interface IFileId
	{
		[NotNull]
		string Id { get; set; }
		[NotNull]
		string Container { get; set; }
		string Name { get; set; }
	}
}
