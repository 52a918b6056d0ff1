/*
 * Lookup adapter with entities on the left and models on the right. Entities are found or created
 * through a ModelEntityLookup keyed by TKey with EntityFactory, and models through BasicLookup
 * with BasicFactory.
 */
using ElneTia.Interfaces;
using ElneTia.Lookup;

namespace ElneTia.Adapter
{
    public abstract class EntityModelAdapter<T, TEntity, TKey, TModelEntityLookup, TModel> : AbstractLookupAdapter<T, TEntity, EntityFactory<TEntity>, TModelEntityLookup, TModel, BasicFactory<TModel>, BasicLookup<TEntity, TModel>>
    where T : EntityModelAdapter<T, TEntity, TKey, TModelEntityLookup, TModel>
    where TEntity : class, IEntity<TKey>
    where TModelEntityLookup : ModelEntityLookup<TModel, TEntity, TKey>
    where TModel : class
    {
        protected EntityModelAdapter(TModelEntityLookup lookupLeft, BasicLookup<TEntity, TModel> lookupRight) : base(lookupLeft, lookupRight)
        {
        }
    }
}
