using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;
using ElneTia.Interfaces.Repository.EventHandler;
using SQLite;

namespace ElneTia.Repository
{
    /// <summary>
    /// One entity type's table in the local SQLite database, made from the entity's attributes on first use.
    /// Create, Save and Delete queue a change in the unit of work; a committed change waits here until
    /// SaveChanges writes it, then the helpers run the repository's event handlers. A change rolled back
    /// never reaches the table.
    /// </summary>
    public class SQLiteRepository<TEntity, TKey> : ICanSave<TEntity>, ICanDelete<TEntity>, ICanGetAll<TEntity>,
        ICanGetById<TEntity, TKey>, ICanGetCount<TEntity>, ICanQueryByLinq<TEntity>
        where TEntity : class, IEntity<TKey>, new()
    {
        protected readonly SQLiteConnection Connection;
        private readonly IAccessor _accessor;
        private readonly CanCreateHelper<TEntity, TKey> _createHelper;
        private readonly CanSaveHelper<TEntity, TKey> _saveHelper;
        private readonly CanDeleteHelper<TEntity, TKey> _deleteHelper;
        private readonly List<Action> _committed = new List<Action>();
        private IRepositoryEventHandler<TEntity>[] _eventHandlers;

        public SQLiteRepository(SQLiteConnection connection, IAccessor accessor)
        {
            Connection = connection;
            _accessor = accessor;
            Connection.CreateTable<TEntity>();
            _createHelper = new CanCreateHelper<TEntity, TKey>(this, accessor.GetAll<IChangeEventHandler<TEntity, TKey, ICanCreate<TEntity>>>(), accessor);
            _saveHelper = new CanSaveHelper<TEntity, TKey>(this, accessor.GetAll<IChangeEventHandler<TEntity, TKey, ICanSave<TEntity>>>(), accessor);
            _deleteHelper = new CanDeleteHelper<TEntity, TKey>(this, accessor.GetAll<IChangeEventHandler<TEntity, TKey, ICanDelete<TEntity>>>(), accessor);
        }

        public string DataSystemName => "SQLite";

        public bool IsAsync => false;

        public IEnumerable<IRepositoryEventHandler<TEntity>> EventHandlers =>
            _eventHandlers ?? (_eventHandlers = _accessor.GetAll<IRepositoryEventHandler<TEntity>>().ToArray());

        public IUnitOfWork UnitOfWork => _accessor.Get<IUnitOfWork>();

        private void Stage(Action write)
        {
            lock (_committed)
                _committed.Add(write);
        }

        /// <summary>
        /// Writes the committed changes in commit order in one transaction, then runs the created, saved and
        /// deleted handlers.
        /// </summary>
        public void SaveChanges()
        {
            Action[] writes;
            lock (_committed)
            {
                writes = _committed.ToArray();
                _committed.Clear();
            }
            if (writes.Length > 0)
                Connection.RunInTransaction(() => Array.ForEach(writes, w => w()));

            _createHelper.SaveChanges();
            _saveHelper.SaveChanges();
            _deleteHelper.SaveChanges();
        }

        public TEntity Create(IDictionary<string, object> args) => _createHelper.Create(null, args);

        public TEntity Create(Action<TEntity> initialization, IDictionary<string, object> args) => _createHelper.Create(initialization, args);

        public void CommitCreate(TEntity entity)
        {
            Stage(() => Connection.Insert(entity));
            _createHelper.CommitCreate(entity);
        }

        public void RollbackCreate(TEntity entity)
        {
        }

        public void Save(TEntity entity) => _saveHelper.Save(entity);

        /// <summary>
        /// A row not yet in the table (a created entity saved before its commit, or one never created) is
        /// inserted.
        /// </summary>
        public void CommitSave(TEntity entity)
        {
            Stage(() =>
            {
                if (Connection.Update(entity) == 0)
                    Connection.Insert(entity);
            });
            _saveHelper.CommitSave(entity);
        }

        public void RollbackSave(TEntity entity)
        {
        }

        public void Delete(TEntity entity) => _deleteHelper.Delete(entity);

        public void CommitDelete(TEntity entity)
        {
            Stage(() => Connection.Delete(entity));
            _deleteHelper.CommitDelete(entity);
        }

        public void RollbackDelete(TEntity entity)
        {
        }

        public IEnumerable<TEntity> GetAll() => Connection.Table<TEntity>().ToArray();

        public TEntity GetById(TKey id) => Connection.Find<TEntity>(id);

        public int GetCount() => Connection.Table<TEntity>().Count();

        /// <summary>
        /// Reads the table each time it is enumerated; the LINQ operators run in memory.
        /// </summary>
        public IQueryable<TEntity> Query() => Connection.Table<TEntity>().AsQueryable();
    }
}
