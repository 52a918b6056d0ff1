/*
 * Fetches the current plan and turns the response model into a CurrentPlan domain object.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Model.V1;

namespace ElneTia.Client.Api
{
    public class CurrentPlanEndpoint
    {
        private readonly IHttpClient _client;

        public CurrentPlanEndpoint(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<CurrentPlan> Get()
        {
            var model = await _client.GetAsync<CurrentPlanModel>("v1/currentplan");

            // Only Id and PlanId are carried over; any other fields of the model are dropped.
            return new CurrentPlan(model.Id, model.PlanId);
        }
    }
}
