/*
 * Flattens a V1 calendar recurrence model onto the client domain entity. Plain fields are copied
 * as they are. The data template becomes a JSON string and the excluded indices become one
 * comma-separated string, so the entity holds only simple values.
 */
namespace ElneTia.Client.Api.Adapters.V1
{
    using System;
    using ElneTia.Adapter;
    using ElneTia.Client.Domain;
    using System.Threading.Tasks;
    using ElneTia.Interfaces;
    using ElneTia.Model.V1;
    using Newtonsoft.Json;

    public class CalendarRecurrenceAdapter : SyncAdapter<CalendarRecurrence, CalendarRecurrenceModel>
    {
        public CalendarRecurrenceAdapter(IAccessor accessor)
            : base(accessor)
        {
        }

        protected override Task Adapt(CalendarRecurrenceModel model, CalendarRecurrence entity)
        {
            // Stored as lowercase text, so ids that differ only in letter case give the same
            // string.
            entity.Id = model.Id.ToString().ToLowerInvariant();
            entity.Created = model.Created;
            entity.CreatorId = model.CreatorId;
            // A null template stays null instead of being serialized as the JSON text "null".
            entity.DataTemplate = model.DataTemplate == null
                ? null
                : JsonConvert.SerializeObject(model.DataTemplate);
            entity.EndDate = model.EndDate;
            // For example, [2, 5, 9] becomes "2,5,9", and an empty collection becomes "".
            // string.Join throws on a null collection, so ExcludedIndices must be set.
            entity.ExcludedIndices = string.Join(",", model.ExcludedIndices);
            entity.MemberId = model.MemberId;
            entity.ModifierId = model.ModifierId;
            entity.Occurrences = model.Occurrences;
            entity.RecurEvery = model.RecurEvery;
            entity.RecurType = model.RecurType;
            entity.StartDate = model.StartDate;
            entity.TemplateType = model.TemplateType;
            entity.Updated = model.Updated;
            entity.WeekDays = model.WeekDays;

            return Task.FromResult(true);
        }
    }
}
