/*
 * Sends one POST with no body to "v1/devops/resetmember" and completes without a result.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Api
{
    public class DevOps
    {
        private readonly IHttpClient _client;

        public DevOps(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task ResetMemberAsync()
        {
            await _client.PostAsync("v1/devops/resetmember").ConfigureAwait(false);
        }
    }
}
