/*
 * Called with the created, deleted and saved entities once a commit is done.
 */
namespace ElneTia.Interfaces
{
	public interface ICommitEventHandler
	{
		void OnCommitted(ICommitSet set);
	}
}
