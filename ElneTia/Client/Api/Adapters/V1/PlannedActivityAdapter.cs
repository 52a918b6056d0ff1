/*
 * Copies every field in both directions between the PlannedActivity entity and the V1
 * PlannedActivityModel, with one Adapt override for each direction. On the entity, Guid ids are
 * held as lowercase strings and TimeSpan values as whole seconds in ints. Each reverse step
 * rebuilds the richer type. Both overrides do their work synchronously and return an already
 * completed task.
 */
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Model.V1;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class PlannedActivityAdapter : SyncAdapter<PlannedActivity, PlannedActivityModel>
    {
        public PlannedActivityAdapter(IAccessor accessor) : base(accessor)
        {
        }

        protected override Task Adapt(PlannedActivityModel model, PlannedActivity entity)
        {
            // Ids are written as lowercase hyphenated Guid text, the form the reverse override
            // parses back. WorkoutRecordId below follows the same rule and stays null when the
            // model has none.
            entity.Id = model.Id.ToString().ToLowerInvariant();
            entity.Created = model.Created;
            entity.CreatorId = model.CreatorId;
            entity.Updated = model.Updated;
            entity.Date = model.Date;
            // Casting the double seconds to int drops any fraction, so 06:30:00.750 becomes 23400.
            // A null TimeOfDay stays null through the lifted ?. access.
            entity.TimeOfDay = (int?) model.TimeOfDay?.TotalSeconds;
            entity.Distance = model.Distance3;
            // Duration is not nullable here, so it is always written. ActualDuration below uses
            // the nullable form of the same truncating conversion.
            entity.Duration = (int) model.Duration.TotalSeconds;
            entity.MemberId = model.MemberId;
            entity.PlanIndex = model.PlanIndex;
            entity.PlannedActivityGroupId = model.PlannedActivityGroupId;
            entity.IsManualComplete = model.IsManualComplete;
            entity.Name = model.Name;
            entity.Notes = model.Notes;
            entity.RacePriority = model.RacePriority;
            entity.StressEstimateType = model.StressEstimateType;
            entity.StressEstimateValue = model.StressEstimateValue;
            entity.Type = model.Type;
            entity.WorkoutId = model.WorkoutId;
            entity.WorkoutRecordId = model.WorkoutRecordId?.ToString().ToLowerInvariant();

            entity.ActualDate = model.ActualDate;
            entity.ActualDistance = model.ActualDistance3;
            entity.ActualDuration = (int?) model.ActualDuration?.TotalSeconds;
            entity.ActualNotes = model.ActualNotes;
            entity.ActualStressEstimateType = model.ActualStressEstimateType;
            entity.ActualStressEstimateValue = model.ActualStressEstimateValue;

            return Task.FromResult(true);
        }

        protected override Task Adapt(PlannedActivity entity, PlannedActivityModel model)
        {
            // Guid.Parse throws on a null or malformed entity id, so a PlannedActivity must carry
            // a Guid-shaped Id before it can become a model.
            model.Id = System.Guid.Parse(entity.Id);
            model.Created = entity.Created;
            model.CreatorId = entity.CreatorId;
            model.Updated = entity.Updated;
            model.Date = entity.Date;
            // Whole seconds come back as a TimeSpan, so 23400 yields 06:30:00. Fractions dropped
            // on the way in are not recovered.
            model.TimeOfDay = entity.TimeOfDay != null ? System.TimeSpan.FromSeconds(entity.TimeOfDay.Value) : (System.TimeSpan?) null;
            model.Distance3 = entity.Distance;
            model.Duration = System.TimeSpan.FromSeconds(entity.Duration);
            model.MemberId = entity.MemberId;
            model.PlanIndex = entity.PlanIndex;
            model.PlannedActivityGroupId = entity.PlannedActivityGroupId;
            model.IsManualComplete = entity.IsManualComplete;
            model.Name = entity.Name;
            model.Notes = entity.Notes;
            model.RacePriority = entity.RacePriority;
            model.StressEstimateType = entity.StressEstimateType;
            model.StressEstimateValue = entity.StressEstimateValue;
            model.Type = entity.Type;
            model.WorkoutId = entity.WorkoutId;
            model.WorkoutRecordId = entity.WorkoutRecordId != null
                ? System.Guid.Parse(entity.WorkoutRecordId)
                : (System.Guid?) null;

            model.ActualDate = entity.ActualDate;
            model.ActualDistance3 = entity.ActualDistance;
            model.ActualDuration = entity.ActualDuration != null ? System.TimeSpan.FromSeconds(entity.ActualDuration.Value) : (System.TimeSpan?) null;
            model.ActualNotes = entity.ActualNotes;
            model.ActualStressEstimateType = entity.ActualStressEstimateType;
            model.ActualStressEstimateValue = entity.ActualStressEstimateValue;

            return Task.FromResult(true);
        }
    }
}
