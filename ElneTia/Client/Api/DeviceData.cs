/*
 * Uploads a DeviceDataModel with a PUT to "v1/devicedata". No response body is read back, so
 * callers get only completion or an exception.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class DeviceData
    {
        private readonly IHttpClient _client;

        public DeviceData(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task PutAsync(DeviceDataModel model)
        {
            await _client.PutAsync("v1/devicedata", model).ConfigureAwait(false);
        }
    }
}
