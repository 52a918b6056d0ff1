/*
 * Wraps another string-keyed sync result so that only entities the subclass permits can be pushed.
 * LocalUpdates and MissingOnServer are narrowed once, at construction. Every other property passes
 * straight through to the wrapped data.
 */
namespace ElneTia.Client.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElneTia.Interfaces;
    using ElneTia.Shared.Services.Domain;

    public abstract class DoNotPushSpecificEntitiesSyncDataWrapper<TEntity> : ISyncData<string>
        where TEntity : class, IEntity<string>, ISynchronizable, IUpdatable
    {
        private readonly SynchronizableUpdatableSyncData<TEntity, string> _data;
        private readonly List<TEntity> _local;

        public DoNotPushSpecificEntitiesSyncDataWrapper(
            List<TEntity> local,
            SynchronizableUpdatableSyncData<TEntity, string> data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _local = local ?? throw new ArgumentNullException(nameof(local));

            // Ids absent from the local list are dropped as well. For example, with local a, b and
            // c, where b is refused, LocalUpdates [a, b, d] becomes [a]. Intersect also removes
            // duplicates, and later changes to the local list are not reflected.
            var unlimited =
                local.Where(IsPushingAllowed).Select(x => x.Id).ToArray();

            LocalUpdates = _data.LocalUpdates.Intersect(unlimited).ToArray();
            MissingOnServer = _data.MissingOnServer.Intersect(unlimited).ToArray();
        }

        protected abstract bool IsPushingAllowed(TEntity entity);

        public string[] Exclusions => _data.Exclusions;
        public string[] LocalUpdates { get; }
        public string[] MissingOnLocal => _data.MissingOnLocal;
        public string[] MissingOnServer { get; }
        public IDictionary<string, DateTime> Server => _data.Server;
        public string[] ServerUpdates => _data.ServerUpdates;
    }
}
