/*
 * Converts Team entities to and from TeamModel by pairing four scalar properties and registering
 * NormalizeTeamWorkouts through After. That method reconciles the team's TeamWorkout link rows
 * with the workout ids listed on the model. It does this through the unit of work handed to each
 * adapter instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class TeamAdapter : EntityModelAdapter<TeamAdapter, Team, int, TeamLookup, TeamModel>
    {
        static TeamAdapter()
        {
            Map(domain => domain.Id, model => model.Id);
            Map(domain => domain.Name, model => model.Name);
            Map(domain => domain.Description, model => model.Description);
            Map(domain => domain.IsPrivate, model => model.IsPrivate);

            After(NormalizeTeamWorkouts);
        }

        public TeamAdapter(TeamLookup lookupLeft,
            BasicLookup<Team, TeamModel> lookupRight, IUnitOfWork unitOfWork)
            : base(lookupLeft, lookupRight)
        {
            UnitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        public IUnitOfWork UnitOfWork { get; }

        private static void NormalizeTeamWorkouts(
            TeamAdapter adapter, TeamModel model, Team team)
        {
            List<TeamWorkout> teamWorkouts = adapter.UnitOfWork.Query<TeamWorkout>()
                .Where(x => x.TeamId == team.Id)
                .ToList();

            // model.Workouts must be non-null, and its ids are the desired set of links for this
            // team.
            var currentWorkoutIds = model.Workouts
                .Select(x => x.Id)
                .ToArray();

            // ToArray snapshots the stale links, so removing them from teamWorkouts inside the
            // loop does not break the enumeration.
            foreach (TeamWorkout workout in teamWorkouts
                .Where(x => !currentWorkoutIds.Contains(x.WorkoutId)).ToArray())
            {
                teamWorkouts.Remove(workout);
                adapter.UnitOfWork.Delete(workout);
            }

            // Except yields distinct ids, so a workout listed twice on the model gets only one new
            // link. With existing links {1, 2} and model ids {2, 3}, link 1 is deleted above and a
            // link for 3 is created here.
            foreach (int id in currentWorkoutIds.Except(teamWorkouts.Select(w => w.WorkoutId)))
            {
                adapter.UnitOfWork.Save(adapter.UnitOfWork.Create<TeamWorkout>(x =>
                {
                    x.TeamId = team.Id;
                    x.WorkoutId = id;
                }));
            }
        }
    }
}
