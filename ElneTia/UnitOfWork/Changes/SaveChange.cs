/*
 * A change that saves its entity. It records the entity in a CommitSet as saved, and it commits or
 * rolls back through the repository's save methods. It adds no state to the base change.
 */
using System;
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.UnitOfWork.Changes
{
    public class SaveChange<TEntity, TKey> : Change<TEntity, TKey, ICanSave<TEntity>>
        where TEntity : class, IEntity<TKey>
    {
        public SaveChange(IEnumerable<IChangeEventHandler<TEntity, TKey, ICanSave<TEntity>>> eventHandlers, IUnitOfWork unitOfWork)
            : base(eventHandlers, unitOfWork)
        {
        }

        public override void AddTo(CommitSet set)
        {
            // A null set is rejected here, before AddSaved is called.
            if (null == set)
                throw new ArgumentNullException("set");

            set.AddSaved(Entity);
        }

        public override void Commit()
        {
            // An aborted save returns before it reaches the repository.
            if (Abort)
                return;

            Repository.CommitSave(Entity);
        }

        public override void Rollback()
        {
            // Rollback ignores Abort and always forwards to the repository.
            Repository.RollbackSave(Entity);
        }
    }
}
