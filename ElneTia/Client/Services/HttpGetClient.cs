using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// GETs of absolute URLs (avatars, the update feed) with no credentials; GetStringAsync returns
    /// the status and body of any answer instead of throwing.
    /// </summary>
    public class HttpGetClient : IHttpGetClient
    {
        private readonly HttpClient _client = new HttpClient();

        public Task<byte[]> GetAsync(string url) => _client.GetByteArrayAsync(url);

        public async Task<HttpContentResult<string>> GetStringAsync(string url)
        {
            using (var response = await _client.GetAsync(url).ConfigureAwait(false))
            {
                return new HttpContentResult<string>
                {
                    StatusCode = response.StatusCode,
                    Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                };
            }
        }

        public Task<Stream> GetStreamAsync(string url) => _client.GetStreamAsync(url);
    }
}
