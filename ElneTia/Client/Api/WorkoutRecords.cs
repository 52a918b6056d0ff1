/*
 * Reads and writes workout records on the v3 resource and builds image URLs for outside rides as
 * the IOutsideRideMapImageUrlProvider. GetAsync is a one-id call into GetBatchAsync, which always
 * asks for ride data as JSON. GetIdsAsync returns the listed UpdateModel entries in reverse server
 * order. DeleteAsync treats 404 as success, and PutAsync returns records that carry OutsideInfo
 * without sending them.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Model;
using ElneTia.Model.V3;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Api
{
    public class WorkoutRecords : IOutsideRideMapImageUrlProvider
    {
        private readonly IHttpClient _client;
        private readonly FileLogWriter _logger;

        public WorkoutRecords(IHttpClient client, IFileLogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _client = client ?? throw new ArgumentNullException(nameof(client));
            // The writer is tagged with the runtime type name, so a subclass would log under its
            // own name.
            _logger = new FileLogWriter(logger, GetType().Name);
        }

        public async Task DeleteAsync(Guid id, CancellationToken cancellationToken)
        {
            try
            {
                await _client.DeleteAsync($"v3/workoutrecords?id={id}", cancellationToken).ConfigureAwait(false);
            }
            catch (HttpException ex)
            {
                // We can safely ignore this. This just means someone else already deleted the ride, so we're good.
                if (HttpStatusCode.NotFound != ex.StatusCode)
                {
                    // A bare throw keeps the original stack trace for every status other than
                    // NotFound.
                    throw;
                }
            }
        }

        public async Task<WorkoutRecordModel> GetAsync(Guid id, CancellationToken cancellationToken)
        {
            var all = await GetBatchAsync(new[] { id }, cancellationToken);
            // Returns null when the server sends no record, and throws InvalidOperationException
            // if it sends more than one.
            return all.SingleOrDefault();
        }

        public async Task<WorkoutRecordModel[]> GetBatchAsync(Guid[] ids, CancellationToken cancellationToken)
        {
            // Keys are joined with commas and "&rideData=json" is always appended, e.g.
            // "v3/workoutrecords?ids=<id1>,<id2>&rideData=json".
            return await _client
                .GetAsync<WorkoutRecordModel[]>("v3/workoutrecords?ids=" + string.Join(",", ids) + "&rideData=json", cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<UpdateModel[]> GetIdsAsync(CancellationToken cancellationToken)
        {
            var all = await _client.GetAsync<UpdateModel[]>("v3/workoutrecords", cancellationToken).ConfigureAwait(false);
            // Reverse flips the order in which the server listed the entries, so callers receive
            // the last one first.
            return all.Reverse().ToArray();
        }

        public async Task<WorkoutRecordModel> PutAsync(WorkoutRecordModel model, CancellationToken cancellationToken)
        {
            // Records with OutsideInfo are handed back unchanged and never sent with the PUT.
            if (model.OutsideInfo != null)
            {
                return model;
            }

            return await _client
                .PutAsync<WorkoutRecordModel, WorkoutRecordModel>("v3/workoutrecords", model, cancellationToken)
                .ConfigureAwait(false);
        }

        public string GetMapImageUrl(WorkoutRecord ride, ImageSize size)
        {
            if (!ride.IsOutside)
            {
                throw new ArgumentException("ride is not an outside ride.");
            }

            // Scale 1 drops the suffix: a size of 640 by 480 gives "640x480", and scale 2 gives
            // "640x480@2".
            var widthHeight = size.Scale == 1
                ? $"{size.Width}x{size.Height}"
                : $"{size.Width}x{size.Height}@{size.Scale}";

            // Nothing is inserted between BaseUrl and the path, so BaseUrl must supply the
            // trailing separator.
            return _client.BaseUrl + "v1/outsiderideimages/" + ride.Id + "?size=" + widthHeight;
        }
    }
}
