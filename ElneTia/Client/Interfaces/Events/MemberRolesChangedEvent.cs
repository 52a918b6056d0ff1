/*
 * Event whose payload is the Member whose roles changed.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces.Events
{
    public class MemberRolesChangedEvent : Event<Member>
    {
        public MemberRolesChangedEvent(Member item) : base(item)
        {
        }
    }
}
