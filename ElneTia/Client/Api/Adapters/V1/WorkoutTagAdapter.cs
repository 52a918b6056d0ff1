/*
 * Copies the four fields of a WorkoutTagModel onto an existing WorkoutTag; the work is
 * synchronous, so Adapt returns a task that has already completed.
 */
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class WorkoutTagAdapter: SyncAdapter<WorkoutTag, WorkoutTagModel>
    {
        public WorkoutTagAdapter(IAccessor accessor) : base(accessor)
        {
        }

        protected override Task Adapt(WorkoutTagModel model, WorkoutTag entity)
        {
            entity.Id = model.Id;
            entity.Updated = model.Updated;
            entity.MemberId = model.MemberId;
            entity.Text = model.Text;
            return Task.FromResult(true);
        }
    }
}
