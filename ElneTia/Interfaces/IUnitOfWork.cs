/*
 * Gives one place to create, save, delete, fetch, count and query entities of any type. It extends
 * ITransactable, so the pending work is committed or rolled back as a whole. AddChange lets
 * callers queue their own IChange. BeginTransaction hands out a key for a batch, and Commit(key)
 * closes that batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ElneTia.Interfaces
{
	public interface IUnitOfWork : ITransactable
	{
		void AddChange(IChange change);
		TEntity Create<TEntity>() where TEntity : IEntity;
		/// <summary>
		/// The Create overloads differ only in an optional initialization callback and in args
		/// given either as a dictionary or as an object.
		/// </summary>
		TEntity Create<TEntity>(Action<TEntity> initialization) where TEntity : IEntity;
		TEntity Create<TEntity>(Action<TEntity> initialization, IDictionary<string, object> args) where TEntity : IEntity;
		TEntity Create<TEntity>(Action<TEntity> initialization, object args) where TEntity : IEntity;
		TEntity Create<TEntity>(IDictionary<string, object> args) where TEntity : IEntity;
		TEntity Create<TEntity>(object args) where TEntity : IEntity;
		void Delete<TEntity>(TEntity entity) where TEntity : IEntity;
		void DeleteAll<TEntity>(IEnumerable<TEntity> entities) where TEntity : IEntity;
		/// <summary>
		/// Deletes every entity the expression matches, rather than a given list.
		/// </summary>
		void DeleteAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : IEntity;
		IEnumerable<TEntity> GetAll<TEntity>() where TEntity : IEntity;
		/// <summary>
		/// TKey must match the id type from the entity's IEntity&lt;TKey&gt;.
		/// </summary>
		TEntity GetById<TEntity, TKey>(TKey id) where TEntity : IEntity<TKey>;
		int GetCount<TEntity>() where TEntity : IEntity;
		TRepository GetRepository<TRepository, TEntity>() where TRepository : class, IRepository<TEntity> where TEntity : IEntity;
		IQueryable<TEntity> Query<TEntity>() where TEntity : IEntity;
		IQueryable<TEntity> Query<TEntity>(IPredicate<TEntity> predicate) where TEntity : IEntity;
		IQueryable<TEntity> QueryWhere<TEntity>(IPredicate<TEntity> predicate) where TEntity : IEntity;
		/// <summary>
		/// Save&lt;TEntity, TKey&gt; needs a keyed entity, while Save&lt;TEntity&gt; takes any
		/// entity.
		/// </summary>
		void Save<TEntity, TKey>(TEntity entity) where TEntity : IEntity<TKey>;
		void Save<TEntity>(TEntity entity) where TEntity : IEntity;
		/// <summary>
		/// Starts a batch of changes; Commit(key) commits them together.
		/// </summary>
		object BeginTransaction();
		void Commit(object key);
	}
}
