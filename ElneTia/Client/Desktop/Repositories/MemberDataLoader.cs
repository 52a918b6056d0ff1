using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Repositories
{
    /// <summary>
    /// A member signed in, or restored at start, is synced, and once a sync has run the model caches
    /// that the screens read are loaded; they then follow the persisted entities themselves. Signing
    /// out cancels the sync and empties the caches.
    /// </summary>
    public class MemberDataLoader : Component
    {
        public MemberDataLoader(IAccessor accessor) : base(accessor)
        {
        }

        /// <summary>
        /// Called once at start, after the first screen is shown (the sync screen waits for the end of
        /// the sync that this starts).
        /// </summary>
        public IDisposable Start()
        {
            var sync = GetDependency<ISynchronizationService>();
            // Prerequisites first; unloading a cache leaves its prerequisites loaded, so all are listed.
            var caches = new IModelCache[]
            {
                GetDependency<MemberWorkoutModelCache>(), GetDependency<WorkoutModelCache>(), GetDependency<TeamMemberWorkoutModelCache>(),
                GetDependency<WorkoutRecordModelCache>(), GetDependency<TrainerSettingsModelCache>(), GetDependency<VideoGroupModelCache>()
            };
            return new CompositeDisposable(
                MemberService.CurrentMemberChanged.StartWith(Member).Subscribe(member =>
                {
                    if (member == null)
                    {
                        sync.CancelSync("signed out", false);
                    }
                    else
                    {
                        sync.Sync().DoNotAwait();
                    }
                }),
                Bus.OfType<SynchronizationCompletedEvent>().Select(_ => true)
                    .Merge(MemberService.CurrentMemberChanged.Where(member => member == null).Select(_ => false))
                    .SequentialSubscribeAsync(async load =>
                    {
                        foreach (var cache in caches)
                        {
                            try
                            {
                                await (load && Member != null ? cache.LoadAsync() : cache.UnloadAsync());
                            }
                            catch (Exception ex)
                            {
                                Log(ex);
                            }
                        }
                    }));
        }
    }
}
