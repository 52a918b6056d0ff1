/*
 * Pushes a single planned activity to the server with a PUT and returns the server's model, which
 * the base class adapts back onto the entity. The accessor comes from the constructor and is used
 * by the inherited Adapter lookup, among others.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Model.V1;

namespace ElneTia.Client.Commands
{
    public class PlannedActivityIndividualSyncCommand : IndividualSyncCommand<PlannedActivity, string, PlannedActivityModel>
    {
        public PlannedActivityIndividualSyncCommand(IAccessor accessor)
        {
            Accessor = accessor;
        }

        protected override async Task<PlannedActivityModel> PushAsync(PlannedActivityModel model)
        {
            return await ApiClientContext.PlannedActivities.PutAsync(model, CancellationToken.None);
        }
    }
}
