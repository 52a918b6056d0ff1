/*
 * Sync base for data types whose server API returns every model in one call. PullModels fetches
 * all models once, derives their ids and reports them through OnPulledKeys. It then builds a
 * PullResult whose loader ignores its argument and returns the whole array already fetched.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElneTia.Interfaces;
using System.Runtime.Serialization;

namespace ElneTia.Client.Commands
{
    [DataContract]
    abstract class NonBatchableSyncCommand<TModel, TEntity, TKey> : SyncCommand<TModel, TEntity, TKey>
        where TModel : class, new()
        where TEntity : class, IEntity<TKey>
    {
        protected NonBatchableSyncCommand(Func<TModel, TKey> getEntityId)
            : base(getEntityId)
        {
        }

        protected abstract Task<TModel[]> PullAllModels();

        protected override async Task<PullResult> PullModels()
        {
            var models = await PullAllModels();

            var ids = models.Select(GetEntityId).ToArray();

            OnPulledKeys(ids);

            return new PullResult(
                this.FileLogWriter,
                ids,
                ids,
                _ => Task.FromResult(models),
                null);
        }
    }
}
