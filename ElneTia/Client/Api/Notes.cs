/*
 * Sends a note update with a PUT to "v1/notes" and returns the server's response as a string. No
 * other note operations are wrapped here.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class Notes
    {
        private readonly IHttpClient _client;

        public Notes(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<string> PutAsync(NoteUpdateModel model)
        {
            return await _client.PutAsync<NoteUpdateModel, string>("v1/notes", model).ConfigureAwait(false);
        }
    }
}
