/*
 * Converts PlannedActivityGroup entities to and from the V1 model. The Guid id is parsed from its
 * lowercase string form. The free-form Data payload is held as JSON text on the entity and as a
 * JObject on the model.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Model.V1;
using static Newtonsoft.Json.JsonConvert;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class PlannedActivityGroupAdapter : SyncAdapter<PlannedActivityGroup, PlannedActivityGroupModel>
    {
        public PlannedActivityGroupAdapter(IAccessor accessor) : base(accessor)
        {
        }

        protected override Task Adapt(PlannedActivityGroup entity, PlannedActivityGroupModel model)
        {
            model.Id = System.Guid.Parse(entity.Id);
            model.Created = entity.Created;
            model.Updated = entity.Updated;
            // Null, empty or whitespace-only text becomes a null JObject without reaching the
            // parser.
            model.Data = !string.IsNullOrWhiteSpace(entity.Data) ? DeserializeObject<JObject>(entity.Data) : null;
            model.MemberId = entity.MemberId;

            return Task.FromResult(true);
        }

        protected override Task Adapt(PlannedActivityGroupModel model, PlannedActivityGroup entity)
        {
            entity.Id = model.Id.ToString().ToLowerInvariant();
            entity.Created = model.Created;
            entity.Updated = model.Updated;
            // A null JObject stores null, so whitespace-only Data read from the entity comes back
            // as null after a round trip.
            entity.Data = model.Data != null ? SerializeObject(model.Data) : null;
            entity.MemberId = model.MemberId;

            return Task.FromResult(true);
        }
    }
}
