/*
 * Sends application log entries to the "v1/applicationlogs" resource. PostAsync creates an entry
 * and returns the server's copy, while PutAsync sends an AppLogModel and returns nothing.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class ApplicationLogs
    {
        private readonly IHttpClient _client;

        public ApplicationLogs(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<LogModel> PostAsync(LogModel model)
        {
            return await _client.PostAsync<LogModel, LogModel>("v1/applicationlogs", model).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same path as PostAsync, but with a different model type and HTTP verb.
        /// </summary>
        public async Task PutAsync(AppLogModel model)
        {
            await _client.PutAsync("v1/applicationlogs", model).ConfigureAwait(false);
        }
    }
}
