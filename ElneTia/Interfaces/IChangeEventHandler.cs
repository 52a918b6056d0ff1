namespace ElneTia.Interfaces
{
	/// <summary>
	/// Defines the interface based contract for a ChangeEventHandler
	/// </summary>
	/// <typeparam name="TEntity">Type of object associated with implementation</typeparam>
	/// <typeparam name="TKey">
	/// Id type of the entity as defined in the IEntity&lt;TKey&gt;
	/// And its derived interfaces
	/// </typeparam>
	/// <typeparam name="TRepository">
	/// Entity repository associated with a TEntity object
	/// </typeparam>
	public interface IChangeEventHandler<TEntity, TKey, TRepository> 
		where TEntity : class, IEntity<TKey>  
		where TRepository : IRepository<TEntity>

	{
		/// <summary>
		/// Handler for Change Events raised when an IChange is committed
		/// into the DB
		/// </summary>
		/// <param name="unitOfWork">
		/// UoW that is the parent to the IChange that
		/// raised the event
		/// </param>
		/// <param name="change">
		/// Change object that raised the event
		/// </param>
		void OnChangeCommitted(IUnitOfWork unitOfWork, IChange<TEntity, TKey, TRepository> change);
		
		/// <summary>
		/// Handler for Change Events raised when an IChange is in the process
		/// of being committed into the DB. This Handler has the oppotunity to
		/// abort the intended Change:
		/// 
		/// 	change.Abort = true;
		/// </summary>
		/// <param name="unitOfWork">
		/// 	UoW that is the parent to the IChange that
		/// 	raised the event.
		/// </param>
		/// <param name="change">
		/// 	Change object that raised the eveent.
		/// </param>
		void OnChangeCommitting(IUnitOfWork unitOfWork, IChange<TEntity, TKey, TRepository> change);
		
		/// <summary>
		/// Handler for Change Events raised when an IChange has been Rolled Back
		/// </summary>
		/// <param name="unitOfWork">
		/// 	UoW that is the parent to the IChange that
		/// 	raised the event.
		/// </param>
		/// <param name="change">
		/// 	Change object that raised the eveent.
		/// </param>
		void OnChangeRolledBack(IUnitOfWork unitOfWork, IChange<TEntity, TKey, TRepository> change);

		/// <summary>
		/// Handler for Change Events raised when an IChange is in the process
		/// of being rolled back from the DB. This Handler has the oppotunity to
		/// abort the intended Change:
		/// 
		/// 	change.Abort = true; // or false
		/// </summary>
		/// <param name="unitOfWork">
		/// 	UoW that is the parent to the IChange that
		/// 	raised the event.
		/// </param>
		/// <param name="change">
		/// 	Change object that raised the eveent.
		/// </param>
		void OnChangeRollingBack(IUnitOfWork unitOfWork, IChange<TEntity, TKey, TRepository> change);
	}
}
