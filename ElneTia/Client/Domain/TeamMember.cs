/*
 * Link row pairing a member with a team under a database-assigned id.
 */
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class TeamMember : IEntity<int>
    {
        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int MemberId { get; set; }

        public int TeamId { get; set; }

        #endregion properties
    }
}
