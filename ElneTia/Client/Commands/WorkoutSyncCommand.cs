/*
 * Syncs workouts for one member. Workout rows can be shared between members and are tied to each
 * member by MemberWorkout link rows. ExistingPairs maps workout Id to the current member's link.
 * It is filled in Initialize before the base runs, and the other overrides here read it. When
 * pulling, a server workout that already exists locally but lacks a link gets one. Saving adds a
 * missing link, and a local delete removes the workout row only when no other member links to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Model;
using ElneTia.Model.V2;

namespace ElneTia.Client.Commands
{
    [DataContract]
    internal class WorkoutSyncCommand : UpdatableSyncCommand<WorkoutModel, Workout, int>
    {
        public WorkoutSyncCommand() : base(m => m.Id)
        {
        }

        private Dictionary<int, MemberWorkout> ExistingPairs { get; set; }

        protected override string Name => "Workouts";
        protected override Workout[] GetExistingEntities() => UnitOfWork.GetRepository<IWorkoutRepository, Workout>().Get(Member);
        protected override void LocalDelete(Workout entity)
        {
            // Workouts that this member does not link to are left alone.
            if (!ExistingPairs.ContainsKey(entity.Id)) { return; }
            
            //Delete only if there is a reference from only the last remaining member
            if (1 == UnitOfWork.Query<MemberWorkout>().Count(x => x.WorkoutId == entity.Id)) 
            { 
                // For example, if two members link workout 7, the count is 2, so only this
                // member's link is deleted and the workout stays.
                base.LocalDelete(entity); 
            }

            UnitOfWork.Delete(ExistingPairs[entity.Id]);
            ExistingPairs.Remove(entity.Id);
        }

        protected override async Task Initialize()
        {
            // ToDictionary throws if the member has two links to the same workout.
            ExistingPairs = UnitOfWork.Query<MemberWorkout>().Where(x => x.MemberId == Member.Id).ToDictionary(x => x.WorkoutId);

            await base.Initialize();
        }
        
        protected override Task<WorkoutModel[]> PullBatchAsync(int[] ids)
        {
            return RequireValid(() => ApiClientContext.Workouts.GetBatchAsync(ids, CancellationToken.None));
        }

        protected override async Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            var response = await RequireValid(() => ApiClientContext.Workouts.GetIdsAsync(CancellationToken.None));
            var existing = UnitOfWork.Query<Workout>().ToDictionary(x => x.Id);

            // These workouts already exist locally through another member. Each gets a link for
            // this member, saved once and committed together. It is also added to Lookup.Entities
            // so later steps treat it as existing rather than new.
            foreach (var update in response.Where(x => existing.ContainsKey(x.Id) && !ExistingPairs.ContainsKey(x.Id)))
            { 
                var id = update.Id;
                var memberWorkout = UnitOfWork.Create<MemberWorkout>(x =>
                {
                    x.MemberId = Member.Id;
                    x.WorkoutId = id;
                });

                UnitOfWork.Save(memberWorkout);
                ExistingPairs.Add(id, memberWorkout);
                Lookup.Entities.Add(id, existing[id]);
            }

            UnitOfWork.Commit();
            return response;
        }

        protected override void Save(Workout entity)
        {
            // A link is created only when the member has none, which avoids duplicate link rows.
            if (!ExistingPairs.ContainsKey(entity.Id))
            {
                UnitOfWork.Save(UnitOfWork.Create<MemberWorkout>(x =>
                {
                    x.MemberId = Member.Id;
                    x.WorkoutId = entity.Id;
                }));
            }

            base.Save(entity);
        }
    }
}
