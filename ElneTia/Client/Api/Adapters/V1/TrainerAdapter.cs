/*
 * Converts between Trainer domain objects and TrainerModel by pairing each domain property with a
 * model property in the static constructor, so the pairings are registered once for the type
 * before any instance exists. Instances only forward their two lookups to the base adapter, with
 * TrainerLookup resolving trainers by their integer id.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class TrainerAdapter : EntityModelAdapter<TrainerAdapter, Trainer, int, TrainerLookup, TrainerModel>
    {
        static TrainerAdapter()
        {
            Map(domain => domain.Id, model => model.TrainerId);
            Map(domain => domain.Type, model => model.TrainerType);
            // Coefficients A to D go to the positional fields Value0 to Value3 in that order, so
            // reordering these lines would swap stored values.
            Map(domain => domain.CoefficentA, model => model.Value0);
            Map(domain => domain.CoefficentB, model => model.Value1);
            Map(domain => domain.CoefficentC, model => model.Value2);
            Map(domain => domain.CoefficentD, model => model.Value3);
            Map(domain => domain.Description, model => model.Description);
            Map(domain => domain.ParentId, model => model.ParentId);
            Map(domain => domain.Name, model => model.Name);
            Map(domain => domain.Updated, model => model.LastUpdate);
            // The domain SortOrder is stored in the model's SortOrder2.
            Map(domain => domain.SortOrder, model => model.SortOrder2);
        }

        public TrainerAdapter(TrainerLookup lookupLeft, BasicLookup<Trainer, TrainerModel> lookupRight) : base(lookupLeft, lookupRight)
        {
        }
    }
}
