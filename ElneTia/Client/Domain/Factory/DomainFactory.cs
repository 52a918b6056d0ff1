/*
 * Generic factory that builds an entity through its parameterless constructor. Create is virtual,
 * so CombGuidDomainFactory can call it and then set the id.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Domain.Factory
{
    public class DomainFactory<TEntity> : IFactory<TEntity>
    {
        #region methods

        public virtual TEntity Create()
        {
            // Needs a public parameterless constructor on TEntity, otherwise the call throws at
            // runtime.
            return Activator.CreateInstance<TEntity>();
        }

        #endregion methods
    }
}
