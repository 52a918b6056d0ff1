using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Domain.Factory
{
    public class CombGuidDomainFactory<TEntity> : DomainFactory<TEntity> where TEntity : IEntity<string>
    {
        #region methods

        /// <summary>
        ///     Creates a CombGuid as the entity id.
        /// </summary>
        public override TEntity Create()
        {
            // The base instance is built first, so any Id it sets is replaced.
            TEntity entity = base.Create();

            Guid combGuid = CombGuid.GenerateComb();

            // Converting to string because the GUID might not always be a CombGuid and we want to ensure porting
            // functionality to other platforms
            entity.Id = combGuid.ToString().ToLowerInvariant();

            return entity;
        }

        #endregion methods
    }
}
