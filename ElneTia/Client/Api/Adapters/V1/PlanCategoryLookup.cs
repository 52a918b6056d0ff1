/*
 * Finds PlanCategory entities for PlanCategoryModel instances; the constructor registers the
 * model's Id as the int key used for that lookup.
 */
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class PlanCategoryLookup
        : ModelEntityLookup<PlanCategoryModel, PlanCategory, int>
    {
        public PlanCategoryLookup(EntityFactory<PlanCategory> factory, IAccessor accessor) : base(factory, accessor)
        {
            RegisterGetEntityId(m => m.Id);
        }
    }
}
