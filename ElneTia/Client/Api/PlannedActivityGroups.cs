/*
 * Extends the Guid-keyed reads of GetEndpoint on "v1/plannedactivitygroups" with a POST that
 * creates a group and returns the server's copy.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model.V1;

namespace ElneTia.Client.Api
{
    public class PlannedActivityGroups : GetEndpoint<Guid, PlannedActivityGroupModel>
    {
        public PlannedActivityGroups(IHttpClient client) : base(client, "v1/plannedactivitygroups") { }

        public async Task<PlannedActivityGroupModel> PostAsync(PlannedActivityGroupModel model, CancellationToken cancellationToken)
        {
            // Null is rejected before any request is sent, unlike the inherited batch read, which
            // answers null ids with an empty array.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return await Client
                .PostAsync<PlannedActivityGroupModel, PlannedActivityGroupModel>(Path, model, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
