/*
 * A change that deletes its entity. It records the entity in a CommitSet as deleted, and it
 * commits or rolls back through the repository's delete methods. It adds no state to the base
 * change.
 */
using System;
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.UnitOfWork.Changes
{
    public class DeleteChange<TEntity, TKey> : Change<TEntity, TKey, ICanDelete<TEntity>>
        where TEntity : class, IEntity<TKey>
    {
        public DeleteChange(IEnumerable<IChangeEventHandler<TEntity, TKey, ICanDelete<TEntity>>> eventHandlers, IUnitOfWork unitOfWork)
            : base(eventHandlers, unitOfWork)
        {
        }

        public override void AddTo(CommitSet set)
        {
            // A null set is rejected with the parameter name before AddDeleted is reached.
            if (null == set)
                throw new ArgumentNullException("set");

            set.AddDeleted(Entity);
        }

        public override void Commit()
        {
            // When Abort is set, the delete is skipped and the repository is never called.
            if (Abort)
                return;

            Repository.CommitDelete(Entity);
        }

        public override void Rollback()
        {
            // Abort is not checked here, so a rollback always reaches the repository.
            Repository.RollbackDelete(Entity);
        }
    }
}
