/*
 * Registers a two-way property map between the ant manufacturer domain type and its API model. The
 * static constructor declares which properties correspond. The adapter is built from two lookups,
 * one for each direction. The custom lookup keys items by their int Id.
 */
namespace ElneTia.Client.Api.Adapters.V1
{
    using ElneTia.Adapter;
    using ElneTia.Client.Domain;
    using ElneTia.Lookup;
    using Model;
    using ElneTia.Interfaces;

    public class AntManufacturerAdapter : EntityModelAdapter<AntManufacturerAdapter, AntManufacturer, int, AntManufacturerLookup, AntManufacturerModel>
    {
        /// <summary>
        /// A static constructor runs once per type before the type is first used, so these maps are
        /// registered once and shared by every adapter instance.
        /// </summary>
        static AntManufacturerAdapter()
        {
            Map(domain => domain.Id, model => model.Id);
            Map(domain => domain.Name, model => model.Name);
            Map(domain => domain.Updated, model => model.Updated);
        }

        public AntManufacturerAdapter(
            AntManufacturerLookup lookupLeft,
            BasicLookup<AntManufacturer, AntManufacturerModel> lookupRight)
            : base(lookupLeft, lookupRight)
        {
        }
    }

    public class AntManufacturerLookup : ModelEntityLookup<AntManufacturerModel, AntManufacturer, int>
    {
        public AntManufacturerLookup(EntityFactory<AntManufacturer> factory, IAccessor accessor)
            : base(factory, accessor)
        {
            // Tells the lookup to use Id as the int key for each item.
            this.RegisterGetEntityId(m => m.Id);
        }
    }
}
