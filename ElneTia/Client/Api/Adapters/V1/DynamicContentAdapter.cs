/*
 * Pairs DynamicContent entities with DynamicContentModel objects for import, copying only the Id,
 * Content and Updated values, and declares the lookup used for the domain side.
 */
using System.Linq.Expressions;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
  /// <summary>
  /// Adapter for importing DynamicContent
  /// </summary>
  public class DynamicContentAdapter : EntityModelAdapter<DynamicContentAdapter, DynamicContent, int, DynamicContentLookup, DynamicContentModel>
  {
    static DynamicContentAdapter()
    {
      Map(domain => domain.Id, model => model.Id);
      Map(domain => domain.Content, model => model.Content);
      Map(domain => domain.Updated, model => model.Updated);
    }

    /// <summary>
    /// Primary constructor
    /// </summary>
    public DynamicContentAdapter(DynamicContentLookup lookupLeft, BasicLookup<DynamicContent, DynamicContentModel> lookupRight)
      : base(lookupLeft, lookupRight)
    {
    }
  }

  public class DynamicContentLookup : ModelEntityLookup<DynamicContentModel, DynamicContent, int>
  {
    /// <summary>
    /// Unlike the other lookups in these adapters, this constructor registers no way to read the
    /// entity Id from the model. It only passes the factory and accessor to the base.
    /// </summary>
    public DynamicContentLookup(EntityFactory<DynamicContent> factory, IAccessor accessor)
      : base(factory, accessor)
    {
    }
  }
}
