/*
 * Supplies the annotation-specific parts of a sync command to UpdatableSyncCommand. It provides a
 * key taken from each model's id, a display name, a call that fetches the list of ids with their
 * update data, and a call that fetches annotation models by id. Both API calls go through
 * RequireValid.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Model.V1;

namespace ElneTia.Client.Commands
{
    [DataContract]
    class AnnotationSyncCommand : UpdatableSyncCommand<AnnotationModel, Annotation, string>
    {
        /// <summary>
        /// The key is the id's string form in lower case, so ids that differ only in letter case
        /// map to the same key.
        /// </summary>
        public AnnotationSyncCommand() : base(m => m.Id.ToString().ToLowerInvariant())
        {
        }

        protected override string Name => "Annotations";

        /// <summary>
        /// Each id must be a GUID string; Guid.Parse throws FormatException on any other value,
        /// before the API is called.
        /// </summary>
        protected override Task<AnnotationModel[]> PullBatchAsync(string[] ids)
        {
            return RequireValid(()
                => ApiClientContext.Annotations.GetBatchAsync(ids.Select(Guid.Parse).ToArray(), CancellationToken.None));
        }

        /// <summary>
        /// Both calls pass CancellationToken.None, so they cannot be cancelled once started.
        /// </summary>
        protected override Task<Model.UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(()
                => ApiClientContext.Annotations.GetIdsAsync(CancellationToken.None));
        }
    }
}
