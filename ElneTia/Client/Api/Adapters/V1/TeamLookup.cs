/*
 * Finds Team entities for TeamModel instances through ClientModelEntityLookup; the constructor
 * registers the model's Id as the int key.
 */
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class TeamLookup
        : ClientModelEntityLookup<TeamModel, Team, int>
    {
        public TeamLookup(EntityFactory<Team> factory, IAccessor accessor) : base(factory, accessor)
        {
            RegisterGetEntityId(m => m.Id);
        }
    }
}
