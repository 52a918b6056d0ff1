/*
 * Connects DeviceDetail domain entities to DeviceDetailModel objects for import by pairing each
 * domain property with its model counterpart. It also supplies the lookup that finds entities by
 * the model's integer Id. The mapping table is built once in the static constructor. Each instance
 * receives the lookup for the left (domain) side and a basic lookup for the right (model) side.
 */
using System.Linq.Expressions;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Api.Adapters.V1
{
  /// <summary>
  /// Adapter for importing DeviceDetails
  /// </summary>
  public class DeviceDetailAdapter : EntityModelAdapter<DeviceDetailAdapter, DeviceDetail, int, DeviceDetailLookup, DeviceDetailModel>
  {
    /// <summary>
    /// Runs once for the type, before any instance exists, so the mapping table does not depend on
    /// constructor arguments.
    /// </summary>
    static DeviceDetailAdapter()
    {
      Map(domain => domain.Id, model => model.Id);
      Map(domain => domain.Name, model => model.Name);
      Map(domain => domain.AntManufacturerId, model => model.AntManufacturerId);
      Map(domain => domain.AntModelId, model => model.AntModelId);
      Map(domain => domain.SupportsBluetooth, model => model.SupportsBluetooth);
      Map(domain => domain.AdvertisingData, model => model.AdvertisingData);
      Map(domain => domain.SupportsAnt, model => model.SupportsAnt);
      Map(domain => domain.SensorType, model => model.SensorType);
      Map(domain => domain.PairingHelpId, model => model.PairingHelpId);
      Map(domain => domain.BestPracticesId, model => model.BestPracticesId);
      Map(domain => domain.Updated, model => model.Updated);
    }

    /// <summary>
    /// Primary constructor
    /// </summary>
    public DeviceDetailAdapter(DeviceDetailLookup lookupLeft, BasicLookup<DeviceDetail, DeviceDetailModel> lookupRight)
      : base(lookupLeft, lookupRight)
    {
    }
  }

  public class DeviceDetailLookup : ModelEntityLookup<DeviceDetailModel, DeviceDetail, int>
  {
    public DeviceDetailLookup(EntityFactory<DeviceDetail> factory, IAccessor accessor)
      : base(factory, accessor)
    {
      // Tells the lookup to take the entity key from the model's Id.
      RegisterGetEntityId(m => m.Id);
    }
  }
}
