/*
 * Syncs teams for the current member while keeping TeamMember link rows between the member and
 * each team. Initialize loads the member's links keyed by team id before the base flow runs.
 * Pulling links any stored team the member lacked, saving links a new team, and deleting removes
 * the link and drops the team only when no other member links to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
	[DataContract]
	class TeamSyncCommand : NonBatchableSyncCommand<TeamModel, Team, int>
	{
		public TeamSyncCommand() : base(m => m.Id) {}

		protected override string Name => "Teams";
		private Dictionary<int, TeamMember> ExistingPairs { get; set; }

		protected override Team[] GetExistingEntities() => UnitOfWork.GetRepository<ITeamRepository, Team>()
		                                                                        .Get(Member);

		protected override void LocalDelete(Team entity)
		{
			// Teams the member isn't linked to are left alone.
			if (!ExistingPairs.ContainsKey(entity.Id)) return;

			// The count still includes this member's own link, so 1 means no other member belongs
			// to the team.
			if (1 == UnitOfWork.Query<TeamMember>()
							   .Count(x => x.TeamId == entity.Id))
				base.LocalDelete(entity);
			UnitOfWork.Delete(ExistingPairs[entity.Id]);
			ExistingPairs.Remove(entity.Id);
		}

		protected override async Task Initialize()
		{
			// ToDictionary throws if the member has two links to the same team.
			ExistingPairs = UnitOfWork.Query<TeamMember>().Where(x => x.MemberId == Member.Id).ToDictionary(x => x.TeamId);
			await base.Initialize();
		}

		protected override async Task<TeamModel[]> PullAllModels()
		{
			var models = await RequireValid(() => ApiClientContext.Teams.GetAsync());
			var existing = UnitOfWork.Query<Team>()
			                         .ToDictionary(x => x.Id);

			foreach (var index in models.Where(x => existing.ContainsKey(x.Id) && !ExistingPairs.ContainsKey(x.Id))
			                            .Select(x => x.Id))
			{
				var newPair = UnitOfWork.Create<TeamMember>(x => {
					x.MemberId = Member.Id;
					x.TeamId = index;
				});
				UnitOfWork.Save(newPair);
				ExistingPairs.Add(index, newPair);
				Lookup.Entities.Add(index, existing[index]);
			}
			UnitOfWork.Commit();
			return models;
		}

		protected override void Save(Team entity)
		{
			if (!ExistingPairs.ContainsKey(entity.Id))
				UnitOfWork.Save(UnitOfWork.Create<TeamMember>(x => {
					x.MemberId = Member.Id;
					x.TeamId = entity.Id;
				}));
			base.Save(entity);
		}
	}
}
