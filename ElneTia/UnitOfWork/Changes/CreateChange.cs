/*
 * A change that creates its entity. It records the entity in a CommitSet as created, and it
 * commits or rolls back through the repository's create methods. It has no other state beyond the
 * base change.
 */
using System;
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.UnitOfWork.Changes
{
    public class CreateChange<TEntity, TKey> : Change<TEntity, TKey, ICanCreate<TEntity>>
        where TEntity : class, IEntity<TKey>
    {
        public CreateChange(IEnumerable<IChangeEventHandler<TEntity, TKey, ICanCreate<TEntity>>> eventHandlers, IUnitOfWork unitOfWork)
            : base(eventHandlers, unitOfWork)
        {
        }

        public override void AddTo(CommitSet set)
        {
            // A null set would fail inside AddCreated, so it is rejected here with the parameter
            // name.
            if (null == set)
                throw new ArgumentNullException("set");

            set.AddCreated(Entity);
        }

        public override void Commit()
        {
            // An aborted create leaves the repository untouched.
            if (Abort)
                return;

            Repository.CommitCreate(Entity);
        }

        public override void Rollback()
        {
            // This runs regardless of Abort, so the repository receives the rollback even for an
            // aborted change.
            Repository.RollbackCreate(Entity);
        }
    }
}
