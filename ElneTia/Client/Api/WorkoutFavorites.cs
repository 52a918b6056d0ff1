/*
 * Manages workout favorites on "v1/workoutfavorites". It can delete one by int id, list those
 * changed since a time, and add one with a POST that returns the server's copy.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class WorkoutFavorites
    {
        private readonly IHttpClient _client;

        public WorkoutFavorites(IHttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task DeleteAsync(int id)
        {
            await _client.DeleteAsync($"v1/workoutfavorites?id={id}");
        }

        public async Task<WorkoutFavoriteModel[]> GetAsync(DateTime lastUpdate)
        {
            // The DateTime is written with the current culture's default format and is not
            // URL-encoded here, so its spaces and separators reach the client unchanged.
            return await _client.GetAsync<WorkoutFavoriteModel[]>($"v1/workoutfavorites?lastUpdate={lastUpdate}").ConfigureAwait(false);
        }

        public async Task<WorkoutFavoriteModel> PostAsync(WorkoutFavoriteModel model)
        {
            return await _client.PostAsync<WorkoutFavoriteModel, WorkoutFavoriteModel>("v1/workoutfavorites", model).ConfigureAwait(false);
        }
    }
}
