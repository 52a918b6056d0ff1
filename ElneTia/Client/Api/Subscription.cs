/*
 * Drives the subscription through one resource. GetAsync reads it, and each other method POSTs to
 * a sub-path of "v1/subscription" and returns the resulting SubscriptionModel. CancelAsync and
 * ContinueAsync send no body, while RevertAsync and SwitchAsync send a SwitchModel and reject null
 * before any request.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class Subscription
    {
        private readonly IHttpClient _client;

        public Subscription(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<SubscriptionModel> GetAsync()
        {
            return await _client.GetAsync<SubscriptionModel>("v1/subscription").ConfigureAwait(false);
        }

        public async Task<SubscriptionModel> CancelAsync()
        {
            // POST with no body; the updated subscription comes back in the response.
            return await _client.PostAsync<SubscriptionModel>("v1/subscription/cancel").ConfigureAwait(false);
        }

        public async Task<SubscriptionModel> ContinueAsync()
        {
            return await _client.PostAsync<SubscriptionModel>("v1/subscription/continue").ConfigureAwait(false);
        }

        public async Task<SubscriptionModel> RevertAsync(SwitchModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return await _client.PostAsync<SwitchModel, SubscriptionModel>("v1/subscription/revert", model).ConfigureAwait(false);
        }

        /// <summary>
        /// Shares its body type and null check with RevertAsync; only the path segment differs.
        /// </summary>
        public async Task<SubscriptionModel> SwitchAsync(SwitchModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return await _client.PostAsync<SwitchModel, SubscriptionModel>("v1/subscription/switch", model).ConfigureAwait(false);
        }
    }
}
