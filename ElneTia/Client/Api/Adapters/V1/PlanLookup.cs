/*
 * Lookup that resolves Plan entities from PlanModel objects by the model's integer Id, built on
 * ClientModelEntityLookup.
 */
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
  public class PlanLookup : ClientModelEntityLookup<PlanModel, Plan, int>
  {
    public PlanLookup(EntityFactory<Plan> factory, IAccessor accessor)
      : base(factory, accessor)
    {
      RegisterGetEntityId(m => m.Id);
    }
  }
}
