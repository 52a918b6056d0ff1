namespace ElneTia.Utilities
{
    /// <summary>
    /// Defines a set of entity caches so that calls to EF can enforce caching.
    /// </summary>
    public interface IWeakEntityManager
    {
        /// <summary>
        /// Makes this cache aware of this entity.
        /// </summary>
        /// <param name="entity">Entity to cache.</param>
        /// <returns>A weak entity manager aware version of the Entity.</returns>
        object Ensure(object entity);

        /// <summary>
        /// Clears all entities from the cache.
        /// </summary>
        void PurgeAll();
    }

    /// <summary>
    /// Strongly typed helper for <see cref="IWeakEntityManager" />.
    /// </summary>
    /// <typeparam name="T">Type of entity being stored in the cache.</typeparam>
    public interface IWeakEntityManager<T> : IWeakEntityManager
    {
        /// <summary>
        /// Makes this cache aware of this entity.
        /// </summary>
        /// <param name="entity">Entity to cache.</param>
        /// <returns>A weak entity manager aware version of the Entity.</returns>
        T Ensure(T entity);
    }
}
