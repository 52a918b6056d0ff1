using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Repositories
{
  /// <summary>
  /// Caches a model for each of the signed-in member's trainer settings and keeps it in step with
  /// database changes.
  /// </summary>
  public class TrainerSettingsModelCache : ModelCache<TrainerSettingsModel>
  {
    public TrainerSettingsModelCache(IAccessor accessor)
        : base(accessor)
    {
    }

    TrainerSettingsModel CreateModel(TrainerSettings entity)
    {
      return new TrainerSettingsModel(entity);
    }

    protected override IDisposable Initialize()
    {
      // Each persisted batch is handled in turn, so a later batch never runs before an earlier one
      // finishes updating the cache.
      return OnEntitiesPersisted<TrainerSettings>()
        .SequentialSubscribeAsync(m =>
        {
          // Models are built before taking the data update, so only the adding happens inside it.
          var newModels = m.Created                                     // these are all entities that were just added to the db
            .Where(x => IsCurrentMember(x.MemberId))                 // we only care about this member's
            .Select(CreateModel).ToArray();                               // create a model for each one

          return UpdateDataAsync(data =>
          {
            if (newModels.Any())
              data.AddRange(newModels);                                    // add the models to our cache

            if (m.Deleted.Any())
            {
              // The matches are copied to an array first, so the list is not changed while it is
              // being searched.
              data.RemoveAll(
                    data.Where(x => m.Deleted.Contains(x.Settings)).ToArray());  // find the internal models, and remove them from our cache (can't do this within the Where clause)
            }

            if (m.Saved.Any())
            {
              foreach (var model in
                data.Where(x => m.Saved.Contains(x.Settings))     // find the internal models
                  .ToArray())                                          // because we can't modify a collection that we are iterating over
                model.Refresh();                                            // tell them to do a refresh of their data
            }
          });
        });
    }
    /// <summary>
    /// Loads nothing when no one is signed in, so the cache stays empty until a member exists.
    /// </summary>
    protected override async Task LoadData()
    {
      using (Profiler.Watch())
      {
        var member = MemberService.CurrentMember;
        if (member == null)
          return; // not logged in, no point in doing any work
        // The query runs off the calling thread; the cache is touched only through
        // UpdateDataAsync.
        var models = await Task.Run(() =>
            UnitOfWork.Query<TrainerSettings>()
                .Where(s => s.MemberId == member.Id).ToArray()       // get the domain objects
                .Select(CreateModel).ToArray());                          // create a model object from each one
        if (models.Any())
          await UpdateDataAsync(data => data.AddRange(models));
        LogWriter.WriteLine($"ReloadData Complete. Loaded {models.Length} TrainerSettings");
      }
    }
  }
}
