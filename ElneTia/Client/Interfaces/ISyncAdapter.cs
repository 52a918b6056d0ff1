using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Converts between local entities and server models during a sync.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <typeparam name="TModel">The model type.</typeparam>
    public interface ISyncAdapter<TEntity, TModel>
        where TEntity : class, IEntity
        where TModel : class, new()
    {
        /// <summary>
        /// Turns server models into entities; find looks up an existing entity for each model so it
        /// is updated, not duplicated.
        /// </summary>
        Task<TEntity[]> Coerce(IList<TModel> models, Func<TModel, TEntity> find);
        /// <summary>
        /// Turns local entities into server models for upload.
        /// </summary>
        Task<TModel[]> Coerce(IList<TEntity> entities);
        /// <summary>
        /// Copies the model onto the entity; false means the adapt did not happen.
        /// </summary>
        Task<bool> TryAdapt(TModel model, TEntity entity);
        /// <summary>
        /// Copies the entity onto the model; false means the adapt did not happen.
        /// </summary>
        Task<bool> TryAdapt(TEntity entity, TModel model);
        /// <summary>
        /// Coerces the models as Coerce does, keeping each entity paired with its model.
        /// </summary>
        Task<IDictionary<TModel, TEntity>> Merge(IList<TModel> models, Func<TModel, TEntity> find);
        /// <summary>
        /// True when merged entities are kept in the sync lookup one by one.
        /// </summary>
        bool IsEventSource();
    }
}
