/*
 * Creates entities through the unit of work obtained from the accessor.
 */
using ElneTia.Interfaces;

namespace ElneTia.Adapter
{
    public class EntityFactory<TEntity> : IFactory<TEntity>
    where TEntity : IEntity
    {
        private readonly IAccessor accessor;
        /// <summary>
        /// Resolved on every access rather than cached, so each Create uses whatever IUnitOfWork
        /// the accessor currently returns.
        /// </summary>
        private IUnitOfWork UnitOfWork
        {
            get
            {
                return accessor.Get<IUnitOfWork>();
            }
        }

        public EntityFactory(IAccessor accessor)
        {
            this.accessor = accessor;
        }

        public TEntity Create()
        {
            return UnitOfWork.Create<TEntity>();
        }
    }
}
