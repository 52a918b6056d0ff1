/*
 * Keeps one video group model per video publisher and offers a derived view of those groups.
 * LoadData builds the models on a worker task, sorted by name, and adds them to the shared cache
 * data. FilteredData is built on first access under SyncRoot. Filter stores a lowercased term and
 * resets that view, and any change to the view is announced through FilteringSubject.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Repositories
{
  public class VideoGroupModelCache : ModelCache<VideoGroupModel>, ISearchModelCache<VideoGroupModel>
  {
    readonly IVideoPublishers _videoPublishers;

    string _searchTerm;
    IReactiveDerivedList<VideoGroupModel> _filteredData;
    IFilteredModelCache<WorkoutModel, WorkoutFilterModel> _workoutModelCache;

    public VideoGroupModelCache(IAccessor accessor, IVideoPublishers videoPublishers)
        : base(accessor)
    {
      _videoPublishers = videoPublishers ?? throw new ArgumentNullException(nameof(videoPublishers));
    }

    public IReactiveDerivedList<VideoGroupModel> FilteredData
    {
      get
      {
        lock (SyncRoot)
          return _filteredData ?? (_filteredData = GetFilteredData());
      }
    }

    /// <summary>
    /// Resolved on first use, then reused by every model built in LoadData.
    /// </summary>
    internal IFilteredModelCache<WorkoutModel, WorkoutFilterModel> WorkoutModelCache =>
      _workoutModelCache ?? (_workoutModelCache = this.GetDependency<IFilteredModelCache<WorkoutModel, WorkoutFilterModel>>());

    public void Filter(string searchTerm)
    {
      // A null searchTerm throws here, before the view is reset.
      _searchTerm = searchTerm.ToLowerInvariant();
      FilteredData.Reset(); //triggers filter
    }

    IReactiveDerivedList<VideoGroupModel> GetFilteredData()
    {
      // Keeps only groups with at least one workout; the identity selector means the view holds
      // the same model instances as Data.
      var filtered = Data.CreateDerivedCollection(m => m, m => m.WorkoutCount > 0);
      // Tracks property changes on the items themselves, not only additions and removals.
      filtered.ChangeTrackingEnabled = true;
      filtered.Changing.Subscribe(_ =>
      {
        FilteringSubject.OnNext(this);
      });

      return filtered;
    }

    protected override async Task LoadData()
    {
      using (Profiler.Watch())
      {
        // One model per publisher; building them on a worker task keeps the calling context free.
        var models = await Task.Run(() =>
            _videoPublishers.All.Select(x => new VideoGroupModel(x, WorkoutModelCache)).OrderBy(m => m.Name).ToArray());
        if (models.Any())
          await UpdateDataAsync(data => data.AddRange(models));
      }
    }
  }
}
