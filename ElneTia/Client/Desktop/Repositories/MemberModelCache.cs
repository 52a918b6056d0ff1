/*
 * Keeps two MemberModel wrappers, Current and Editable, of the member the member service reports
 * as current, and exposes them as change-notifying properties. Member changes, avatar change
 * events and member update messages all feed into the same pair: a new member rebuilds both, while
 * the same member or a matching update refreshes both in place. Current and Editable are always
 * set together, so code here treats Editable as non-null whenever Current is.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.Messages;
using ElneTia.Interfaces;
using IMessageBus = ElneTia.Client.Interfaces.IMessageBus;

namespace ElneTia.Client.Desktop.Repositories
{
    public class MemberModelCache : ReactiveUI.ReactiveObject
    {
        private MemberModel? _current;
        private MemberModel? _editable;
        private readonly object _syncRoot = new object();

        public MemberModelCache(IAccessor accessor)
        {
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var member = accessor.Get<IMemberService>();
            // Change notifications are moved onto the UI scheduler before handling, so the
            // property change events are raised there.
            member.CurrentMemberChanged.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(OnCurrentMemberChanged);
            // Seeds the cache from the member already current, because the stream above may only
            // report later changes.
            this.OnCurrentMemberChanged(member.CurrentMember);

            var bus = accessor.Get<IMessageBus>();
            bus.OfType<AvatarChangedEvent>().Where(x => Current != null)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                           {
                               // Checked again because Current can be cleared between the filter
                               // above and delivery on the UI thread.
                               if (Current is null)
                               {
                                   return;
                               }
                               // The chained assignment clears the avatar on both wrappers,
                               // relying on Editable being set whenever Current is.
                               Current.Avatar = Editable!.Avatar = null;
                               Current.Refresh();
                               Editable.Refresh();
                           });
            // Only update messages count here, and this subscription has no ObserveOn, so it runs
            // on whichever thread delivers the message.
            bus.OfType<EntityPersistedMessage<Member>>()
                .Where(epm => epm.Action == EntityPersistedAction.Update)
                .Select(epm => epm.Entity)
                .Subscribe(OnMemberEntityUpdated);
        }

        public MemberModel? Current
        {
            get => _current;
            private set => this.RaiseAndSetIfChanged(ref _current, value);
        }

        public MemberModel? Editable
        {
            get => _editable;
            private set => this.RaiseAndSetIfChanged(ref _editable, value);
        }

        private void OnCurrentMemberChanged(Member item)
        {
            // Serialises the rebuild so the two properties are never assigned from different
            // members.
            lock (_syncRoot)
            {
                if (item == null)
                {
                    this.Current = this.Editable = null;
                }
                else if (this.Current?.Id == item.Id)
                {
                    this.Current.Refresh();
                    this.Editable!.Refresh();
                }
                else
                {
                    // Two separate instances are built so that edits made through Editable do not
                    // show in Current.
                    this.Current = new MemberModel(item);
                    this.Editable = new MemberModel(item);
                }
            }
        }

        public void OnMemberEntityUpdated(Member entity)
        {
            // Ignores updates for any entity other than the one Current wraps, including every
            // update while Current is null.
            if (this.Current?.Member != entity)
            {
                return;
            }
            this.Current?.Refresh();
            this.Editable?.Refresh();
        }
    }
}
