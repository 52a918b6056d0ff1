/*
 * Entity lookup between TrainerModel and Trainer keyed by int; the constructor names TrainerId as
 * the key read from each model.
 */
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class TrainerLookup : ClientModelEntityLookup<TrainerModel, Trainer, int>
    {
        public TrainerLookup(EntityFactory<Trainer> factory, IAccessor accessor) : base(factory, accessor)
        {
            RegisterGetEntityId(m => m.TrainerId);
        }
    }
}
