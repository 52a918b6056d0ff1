/*
 * One change that can be committed or rolled back, with hooks around each step and an Abort flag.
 */
namespace ElneTia.Interfaces
{
	public interface IChange
	{
		bool Abort { get; set; }
		void AddTo(CommitSet set);
		void Commit();
		bool IsAsync { get; }
		void OnCommitted();
		void OnCommitting();
		void OnRolledBack();
		void OnRollingBack();
		void Rollback();
	}
}
