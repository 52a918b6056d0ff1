/*
 * Adds a PUT for planned activities on top of the Guid-keyed batch and id-list reads inherited
 * from GetEndpoint, all on "v1/plannedactivities".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model.V1;

namespace ElneTia.Client.Api
{
    public class PlannedActivities : GetEndpoint<Guid, PlannedActivityModel>
    {
        public PlannedActivities(IHttpClient client) : base(client, "v1/plannedactivities") { }

        /// <summary>
        /// Sends to the same Path that the inherited reads use and returns the server's copy.
        /// </summary>
        public async Task<PlannedActivityModel> PutAsync(PlannedActivityModel model, CancellationToken cancellationToken)
        {
            return await Client
                .PutAsync<PlannedActivityModel, PlannedActivityModel>(Path, model, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
