/*
 * Syncs calendar recurrence records through the generic updatable sync base using string keys
 * built from each model's Guid Id. Both API calls are wrapped in RequireValid so cancellation is
 * checked around them.
 */
namespace ElneTia.Client.Commands
{
    using System;
    using System.Linq;

    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using ElneTia.Client.Domain;
    using ElneTia.Model;
    using ElneTia.Model.V1;

    [DataContract]
    internal class CalendarRecurrenceSyncCommand : UpdatableSyncCommand<CalendarRecurrenceModel, CalendarRecurrence, string>
    {
        /// <summary>
        /// Keys are the Guid written as lowercase text, so the string ids later given to
        /// PullBatchAsync can be parsed straight back into Guids.
        /// </summary>
        public CalendarRecurrenceSyncCommand() : base(m => m.Id.ToString().ToLowerInvariant())
        {
        }

        protected override string Name => $"Calendar Recurrences";

        protected override Task<CalendarRecurrenceModel[]> PullBatchAsync(string[] ids)
            => RequireValid(() => ApiClientContext.CalendarRecurrences.GetBatchAsync(ids.Select(Guid.Parse).ToArray()));

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
            => RequireValid(() => ApiClientContext.CalendarRecurrences.GetIdsAsync());
    }
}
