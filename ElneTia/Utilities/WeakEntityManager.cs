/*
 * Keeps an identity map from entity Id to a weak reference, so callers share one live instance per
 * key without keeping it from being collected. Ensure returns the cached instance when it is still
 * alive; otherwise it registers the given one. Prune drops dead entries, and Purge and PurgeAll
 * remove entries outright. Every operation locks the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;

namespace ElneTia.Utilities
{
    public class WeakEntityManager<TEntity, TKey> : IWeakEntityManager<TEntity>
        where TEntity : class, IEntity<TKey>
    {
        private readonly Dictionary<TKey, System.WeakReference> cache = new Dictionary<TKey, System.WeakReference>();

        object IWeakEntityManager.Ensure(object entity)
        {
            // An argument that is not a TEntity throws ArgumentException, which names both types.
            return Ensure(entity as TEntity ?? throw new ArgumentException(string.Format("Invalid cast of {0} to {1}.", entity.GetType(), typeof (TEntity)), "entity"));
        }

        public TEntity Ensure(TEntity entity)
        {
            if (null == entity)
                throw new ArgumentNullException("entity");

            lock (cache)
            {
                if (!cache.ContainsKey(entity.Id))
                {
                    cache.Add(entity.Id, new WeakReference(entity));
                }
                else
                {
                    var cachedRef = cache[entity.Id];
                    // Target is read before IsAlive is checked, and the local keeps the object
                    // strongly referenced until it is returned, so it cannot be collected in
                    // between.
                    var cachedTarget = cachedRef.Target;
                    if (cachedRef.IsAlive)
                        return cachedTarget as TEntity;

                    // The entry is dead, so the caller's instance replaces it and becomes the
                    // shared one for this Id.
                    cache[entity.Id] = new WeakReference(entity);
                }
            }
            return entity;
        }

        public void Prune()
        {
            lock (cache)
            {
                // ToList snapshots the dead entries first, because removing keys while enumerating
                // the dictionary would throw.
                foreach (var pair in cache.Where(p => !p.Value.IsAlive).ToList())
                {
                    cache.Remove(pair.Key);
                }
            }
        }

        public void Purge(TKey key)
        {
            lock (cache)
            {
                if (cache.ContainsKey(key))
                    cache.Remove(key);
            }
        }

        public void PurgeAll()
        {
            lock (cache)
            {
                cache.Clear();
            }
        }
    }
}
