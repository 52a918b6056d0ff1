/*
 * Fetches every team returned by "v1/teams" as an array, using one GET with no parameters.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class Teams
    {
        private readonly IHttpClient _client;

        public Teams(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<TeamModel[]> GetAsync()
        {
            return await _client.GetAsync<TeamModel[]>("v1/teams").ConfigureAwait(false);
        }
    }
}
