/*
 * Converts between the PlanCategory domain entity and PlanCategoryModel through the generic
 * EntityModelAdapter, keyed by an int id. The property pairs are registered once in the static
 * constructor. Each instance receives its two lookups plus a unit of work, which it exposes to
 * callers.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class PlanCategoryAdapter
        : EntityModelAdapter<PlanCategoryAdapter, PlanCategory, int, PlanCategoryLookup, PlanCategoryModel>
    {
        /// <summary>
        /// A static constructor runs once per type before first use, so these pairings are shared
        /// by every instance. Each call pairs a domain property with the model property of the same
        /// name, so a property added to either type needs its own Map line here.
        /// </summary>
        static PlanCategoryAdapter()
        {
            Map(domain => domain.Id, model => model.Id);
            Map(domain => domain.Name, model => model.Name);
            Map(domain => domain.ParentId, model => model.ParentId);
            Map(domain => domain.SortOrder, model => model.SortOrder);
            Map(domain => domain.Updated, model => model.Updated);
            Map(domain => domain.EnduranceZone, model => model.EnduranceZone);
            Map(domain => domain.SustainedPowerZone, model => model.SustainedPowerZone);
            Map(domain => domain.ThresholdZone, model => model.ThresholdZone);
            Map(domain => domain.V02MaxZone, model => model.V02MaxZone);
            Map(domain => domain.HighPowerZone, model => model.HighPowerZone);
            Map(domain => domain.BurstPowerZone, model => model.BurstPowerZone);
            Map(domain => domain.ForRidersWho, model => model.ForRidersWho);
            Map(domain => domain.Description, model => model.Description);
            Map(domain => domain.ShortName, model => model.ShortName);
            Map(domain => domain.Color, model => model.Color);
            Map(domain => domain.Duration, model => model.Duration);
        }

        public PlanCategoryAdapter(PlanCategoryLookup lookupLeft,
            BasicLookup<PlanCategory, PlanCategoryModel> lookupRight,
            IUnitOfWork unitOfWork
        )
            : base(lookupLeft, lookupRight)
        {
            // A null unit of work fails at construction rather than at a later use.
            UnitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        public IUnitOfWork UnitOfWork { get; }
    }
}
