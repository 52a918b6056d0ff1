/*
 * Copies an annotation from the V1 API model onto a client domain entity, field by field. Only the
 * model-to-entity direction is written here, and it finishes synchronously.
 */
namespace ElneTia.Client.Api.Adapters.V1
{
    using ElneTia.Adapter;
    using ElneTia.Client.Domain;
    using System.Threading.Tasks;
    using ElneTia.Interfaces;
    using ElneTia.Model.V1;

    public class AnnotationAdapter : SyncAdapter<Annotation, AnnotationModel>
    {
        public AnnotationAdapter(IAccessor accessor)
            : base(accessor)
        {
        }

        protected override Task Adapt(AnnotationModel model, Annotation entity)
        {
            // The id is stored as lowercase text, so two ids that differ only in letter case give
            // the same stored string.
            entity.Id = model.Id.ToString().ToLowerInvariant();
            entity.Created = model.Created;
            entity.Updated = model.Updated;
            entity.Date = model.Date;
            // A null TimeOfDay stays null. Otherwise fractional seconds are dropped, so 1:30:45.9
            // becomes 5445.
            entity.TimeOfDay = (int?)model.TimeOfDay?.TotalSeconds;
            // Duration is not nullable and is truncated to whole seconds, so 90.7 s becomes 90.
            entity.Duration = (int)model.Duration.TotalSeconds;
            entity.MemberId = model.MemberId;
            entity.PlannedActivityGroupId = model.PlannedActivityGroupId;
            entity.StyleIndex = model.StyleIndex;
            entity.Text = model.Text;
            entity.Title = model.Title;

            return Task.FromResult(true);
        }
    }
}
