/*
 * Holds MemberWorkoutModel wrappers for the current member's workouts in the base ModelCache and
 * keeps them in step with persistence. LoadData fills the cache once from a query, and Initialize
 * subscribes to batches of persisted MemberWorkout changes. Each batch adds models for created
 * entities, removes models whose entity was deleted and refreshes models whose entity was saved,
 * all inside one UpdateDataAsync call.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Repositories
{
    public class MemberWorkoutModelCache : ModelCache<MemberWorkoutModel>
    {
        public MemberWorkoutModelCache(IAccessor accessor) : base(accessor)
        {
        }

        private MemberWorkoutModel CreateModel(MemberWorkout entity)
        {
            var model = new MemberWorkoutModel(entity);
            return model;
        }

        /// <summary>
        /// Returns the subscription itself as the IDisposable, so disposing it stops the cache
        /// tracking persistence.
        /// </summary>
        protected override IDisposable Initialize()
        {
            return OnEntitiesPersisted<MemberWorkout>().SequentialSubscribeAsync(m =>
                {
                    // Models for created entities are built before UpdateDataAsync, so only the
                    // list changes happen inside its callback.
                    var newModels = m.Created.Select(CreateModel).ToArray();
                    return UpdateDataAsync(data =>
                                           {
                                               if (newModels.Any())
                                               {
                                                   data.AddRange(newModels);
                                               }
                                               if (m.Deleted.Any())
                                               {
                                                   // The matches are copied to an array first so the
                                                   // list is not enumerated while RemoveAll changes it.
                                                   data.RemoveAll(data.Where(x => m.Deleted.Contains(x.MemberWorkout))
                                                                      .ToArray());
                                               }
                                               if (m.Saved.Any())
                                               {
                                                   // Saved entities keep their model instances; Refresh
                                                   // updates them in place instead of replacing them.
                                                   foreach (var model in data.Where(x => m.Saved.Contains(x.MemberWorkout))
                                                                             .ToArray())
                                                   {
                                                       model.Refresh();
                                                   }
                                               }
                                           });
                });
        }

        protected override async Task LoadData()
        {
            using (Profiler.Watch(null))
            {
                // With no current member nothing is loaded and the cache stays as it was.
                var member = MemberService.CurrentMember;
                if (member is null)
                {
                    return;
                }
                // The first ToArray runs the query inside Task.Run, off the calling thread, before
                // CreateModel maps the rows in memory.
                var models = await Task.Run(() => UnitOfWork.Query<MemberWorkout>()
                                                             .Where(x => x.MemberId == member.Id)
                                                             .ToArray()
                                                             .Select(CreateModel)
                                                             .ToArray());
                // Skips UpdateDataAsync entirely when the member has no workouts.
                if (models.Any())
                {
                    await UpdateDataAsync(data => data.AddRange(models));
                }
            }
        }
    }
}
