/*
 * Member event that also keeps the old and new FTP values passed to its constructor, both
 * read-only.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces.Events
{
    public class RampTestChangedFtpEvent : Event<Member>
    {
        public RampTestChangedFtpEvent(Member member, int oldFtp, int newFtp)
            : base(member)
        {
            OldFtp = oldFtp;
            NewFtp = newFtp;
        }

        public int OldFtp { get; }
        public int NewFtp { get; }
    }
}
