/*
 * Model cache that can also fetch a single model by key.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IIndexedModelCache<out TModel, in TKey> : IModelCache<TModel>
    {
        TModel Get(TKey key);
    }
}
